/*
 * Maps each protocol setting type to the label shown beside its value. A type without a case gets
 * the generic "Setting".
 */
using System.Runtime.CompilerServices;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class ProtocolSettingNames
    {
        public static string DisplayName(this ProtocolSettingType type)
        {
            switch(type)
            {
                case ProtocolSettingType.Duration: return "Duration";
                case ProtocolSettingType.Intensity: return "Intensity";
                case ProtocolSettingType.Incline: return "Incline";

                case ProtocolSettingType.StepDuration: return "Step Duration";
                // The "(1)", "(2)" and "(3)" prefixes number the three step families. For Bruce
                // and BruceMod step plans, ProtocolSettingValues.GetSettingGroup places these same
                // settings under Stage 1, 2 and 3.
                case ProtocolSettingType.StepStartingIntensity: return "(1) Starting Intensity";
                case ProtocolSettingType.StepSize: return "(1) Step Intensity Increment";
                case ProtocolSettingType.StepStartingIncline: return "(1) Starting Incline";
                case ProtocolSettingType.StepInclineSize: return "(1) Step Incline Increment";
                case ProtocolSettingType.StepLimit: return "(1) Step Count";

                case ProtocolSettingType.Step2StartingIntensity: return "(2) Starting Intensity";
                case ProtocolSettingType.Step2Size: return "(2) Step Intensity Increment";
                case ProtocolSettingType.Step2StartingIncline: return "(2) Starting Incline";
                case ProtocolSettingType.Step2InclineSize: return "(2) Step Incline Increment";
                case ProtocolSettingType.Step2Limit: return "(2) Step Count";

                case ProtocolSettingType.Step3StartingIntensity: return "(3) Starting Intensity";
                case ProtocolSettingType.Step3Size: return "(3) Step Intensity Increment";
                case ProtocolSettingType.Step3StartingIncline: return "(3) Starting Incline";
                case ProtocolSettingType.Step3InclineSize: return "(3) Step Incline Increment";
                case ProtocolSettingType.Step3Limit: return "(3) Step Count";


                case ProtocolSettingType.IntervalIntensity: return "Interval Intensity";
                case ProtocolSettingType.IntervalDuration: return "Interval Duration";
                // IntervalStartingIntensity carries no interval wording. It reads "Starting
                // Intensity", which differs from the step label "(1) Starting Intensity" only by
                // the prefix.
                case ProtocolSettingType.IntervalStartingIntensity: return "Starting Intensity";
                case ProtocolSettingType.IntervalStepSize: return "Interval Step Intensity";

                case ProtocolSettingType.RecoveryIntensity: return "Recovery Intensity";
                case ProtocolSettingType.RecoveryDuration: return "Recovery Duration";

                // Both resting durations share the label "Time", so the label alone does not tell
                // them apart.
                case ProtocolSettingType.RestingSettleInDuration: return "Time";
                case ProtocolSettingType.RestingMeasurementDuration: return "Time";
            }

            // Reached by every setting type without a case above, for example Duration variants
            // not listed.
            return "Setting";
        }
    }
}
