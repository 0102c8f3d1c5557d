/*
 * Maps an intensity type to the measurement it is recorded as, the measurement for its step
 * target, its display decimals and its short label. Each method handles Speed explicitly and sends
 * Wattage and every other value to the power-based result, so adding a new intensity type silently
 * gets power behaviour until a case is added.
 */
using CYMENIA.Common.Data.Protocols.Default;

namespace CYMENIA.Common.Data.Protocols
{
    public static class ProtocolIntensityTypeHelper
    {
        /// <summary>
        /// Wattage and any unlisted intensity type share the power mapping because the default label
        /// sits on the Wattage case.
        /// </summary>
        public static MeasurementType GetMeasurementType(this ProtocolIntensityType type)
        {
            switch (type)
            {
                case ProtocolIntensityType.Wattage:
                default:
                    return MeasurementType.CyclingPower;
                case ProtocolIntensityType.Speed:
                    return MeasurementType.Speed;
            }
        }

        /// <summary>
        /// The target measurement is separate from the recorded one: power maps to
        /// StepPowerIntensity and speed to StepSpeedIntensity.
        /// </summary>
        public static MeasurementType GetTargetMeasurementType(this ProtocolIntensityType type)
        {
            switch (type)
            {
                case ProtocolIntensityType.Wattage:
                default:
                    return MeasurementType.StepPowerIntensity;
                case ProtocolIntensityType.Speed:
                    return MeasurementType.StepSpeedIntensity;
            }
        }

        /// <summary>
        /// Speed shows one decimal, for example 8.5, while power shows whole numbers, for example
        /// 150.
        /// </summary>
        public static int GetDisplayDecimals(this ProtocolIntensityType type)
        {
            switch (type)
            {
                case ProtocolIntensityType.Wattage:
                default:
                    return 0;
                case ProtocolIntensityType.Speed:
                    return 1;
            }
        }

        /// <summary>
        /// Returns fixed English strings taken straight from the literals.
        /// </summary>
        public static string GetShortLabel(this ProtocolIntensityType type)
        {
            switch (type)
            {
                case ProtocolIntensityType.Wattage:
                default:
                    return "Power";
                case ProtocolIntensityType.Speed:
                    return "Speed";
            }
        }
    }
}
