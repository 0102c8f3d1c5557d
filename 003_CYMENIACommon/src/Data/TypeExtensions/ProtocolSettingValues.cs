/*
 * Supplies what protocol settings are shown and edited with: the measurement type whose unit
 * preference applies, the allowed values, the Bruce stage grouping and a formatted value string.
 * GetFormattedDisplayValue ties these together. It reads the stored value in its default unit from
 * MeasurementTypeUnits and looks up the preferred unit through SettingTargetMeasurementType. It
 * then converts the value and formats it with the decimals from GetSettingValues. Every
 * intensity-related answer depends on whether the intensity type is Wattage.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class ProtocolSettingValues
    {
        /// <summary>
        /// Only intensity-like settings map to a measurement type, so a unit preference stored for
        /// StepPowerIntensity or StepSpeedIntensity also applies to them. Durations, inclines and
        /// step counts return None.
        /// </summary>
        public static MeasurementType SettingTargetMeasurementType(ProtocolIntensityType intensityType, ProtocolSettingType type)
        {
            switch(type)
            {
                case ProtocolSettingType.Duration:
                    return MeasurementType.None;

                case ProtocolSettingType.Intensity:
				case ProtocolSettingType.StepStartingIntensity:
				case ProtocolSettingType.StepSize:
				case ProtocolSettingType.IntervalStartingIntensity:
				case ProtocolSettingType.IntervalIntensity:
				case ProtocolSettingType.IntervalStepSize:
				case ProtocolSettingType.RecoveryIntensity:
                case ProtocolSettingType.Step2StartingIntensity:
				case ProtocolSettingType.Step2Size:
                case ProtocolSettingType.Step3StartingIntensity:
				case ProtocolSettingType.Step3Size:
					// With Wattage, IntervalIntensity gives StepPowerIntensity; with any other
					// intensity type it gives StepSpeedIntensity.
					return intensityType == ProtocolIntensityType.Wattage ? MeasurementType.StepPowerIntensity : MeasurementType.StepSpeedIntensity;
            }

            return MeasurementType.None;
        }

        public static string GetFormattedDisplayValue(this IProtocolSetting setting, ProtocolIntensityType intensityType, MeasurementUnitConvertTable convertTable)
        {
            // The stored setting value is taken to be in this default unit, which is the source of
            // the conversion below.
            var defaultUnit = MeasurementTypeUnits.DefaultUnits(intensityType, setting.Type);

            var unitMeasurementType = SettingTargetMeasurementType(intensityType, setting.Type);
            // When the table's Get yields null, the default unit is used, and the conversion goes
            // from a unit to itself.
            var unit = convertTable.Get(unitMeasurementType) ?? defaultUnit;
            var value = setting.Value;
            var convertedValue = MeasurementUnitConverter.Convert(defaultUnit, unit, value);

            var unitLabel = unit.GetShortLabel();

            // The range is used here only for its decimals count; the value is not checked against
            // the range's bounds.
            var valueRange = GetSettingValues(intensityType, setting.Type);
            var decimals = valueRange.ValueDecimals;


            var n = CultureInfo.InvariantCulture.NumberFormat;
            // With 0 decimals, a value of 1250 formats as "1,250" under "N0" in the invariant
            // culture, and stripping the group separator leaves "1250". The invariant culture
            // keeps the decimal separator a period whatever the user's locale.
            var floatText = convertedValue.ToString("N" + decimals, CultureInfo.InvariantCulture).Replace(n.NumberGroupSeparator, string.Empty);

            // The result is the number, one space and the short label, e.g. "1250 W". A unit of
            // None gives "1250 " with a trailing space.
            var displayValue = string.Format("{0} {1}", floatText, unitLabel);

            return displayValue;
        }

        /// <summary>
        /// None and any other group give an empty string.
        /// </summary>
        public static string GetSettingGroupName(ProtocolSettingGroup group)
        {
            switch(group)
            {
                case ProtocolSettingGroup.Stage1: return "Stage 1";
                case ProtocolSettingGroup.Stage2: return "Stage 2";
                case ProtocolSettingGroup.Stage3: return "Stage 3";
            }

            return "";
        }

        public static ProtocolSettingGroup GetSettingGroup(ProtocolPlanType type, ProtocolPlanSubType subtype, ProtocolIntensityType intensityType, ProtocolSettingType settingType)
        {
            // Stages exist only for StepTest plans of subtype Bruce or BruceMod. Every other plan,
            // and any setting outside the three step families, gets None.
            if(type == ProtocolPlanType.StepTest && (subtype == ProtocolPlanSubType.Bruce || subtype == ProtocolPlanSubType.BruceMod))
            {
                switch(settingType)
                {
                    case ProtocolSettingType.StepStartingIntensity:
                    case ProtocolSettingType.StepSize:
                    case ProtocolSettingType.StepStartingIncline:
                    case ProtocolSettingType.StepInclineSize:
                    case ProtocolSettingType.StepLimit:
                        return ProtocolSettingGroup.Stage1;

                    case ProtocolSettingType.Step2StartingIntensity:
                    case ProtocolSettingType.Step2Size:
                    case ProtocolSettingType.Step2StartingIncline:
                    case ProtocolSettingType.Step2InclineSize:
                    case ProtocolSettingType.Step2Limit:
                        return ProtocolSettingGroup.Stage2;

                    case ProtocolSettingType.Step3StartingIntensity:
                    case ProtocolSettingType.Step3Size:
                    case ProtocolSettingType.Step3StartingIncline:
                    case ProtocolSettingType.Step3InclineSize:
                    case ProtocolSettingType.Step3Limit:
                        return ProtocolSettingGroup.Stage3;
                }
            }

            return ProtocolSettingGroup.None;
        }

        /// <summary>
        /// Each range is in the setting's default unit from MeasurementTypeUnits: watts or km/h for
        /// intensities, percent for inclines and minutes for durations. Two constructor forms
        /// appear: lower and upper bounds plus a final number, or a fixed list of allowed values
        /// plus a final number.
        /// </summary>
        public static ProtocolSettingValueRange GetSettingValues(ProtocolIntensityType intensityType, ProtocolSettingType type)
        {
            switch(type)
            {
                case ProtocolSettingType.Incline:
                case ProtocolSettingType.StepStartingIncline:
                case ProtocolSettingType.StepInclineSize:
                case ProtocolSettingType.Step2StartingIncline:
                case ProtocolSettingType.Step2InclineSize:
                case ProtocolSettingType.Step3StartingIncline:
                case ProtocolSettingType.Step3InclineSize:
                    return new ProtocolSettingValueRange(0, 100, 1);

                case ProtocolSettingType.StepLimit:
                case ProtocolSettingType.Step2Limit:
                case ProtocolSettingType.Step3Limit:
                    // Step counts share the 0 to 100 bounds of inclines but pass 0 instead of 1 as
                    // the final argument.
                    return new ProtocolSettingValueRange(0, 100, 0);

                case ProtocolSettingType.Intensity:
                case ProtocolSettingType.StepStartingIntensity:
                case ProtocolSettingType.StepSize:
                case ProtocolSettingType.IntervalStartingIntensity:
                case ProtocolSettingType.IntervalIntensity:
                case ProtocolSettingType.Step2StartingIntensity:
                case ProtocolSettingType.Step2Size:
                case ProtocolSettingType.Step3StartingIntensity:
                case ProtocolSettingType.Step3Size:
                    // Power intensities range from 10 to 2000 W, and speed intensities from 0 to
                    // 100 km/h. IntervalStepSize and RecoveryIntensity below differ only in
                    // letting power go down to 0 W.
                    return intensityType == ProtocolIntensityType.Wattage ? new ProtocolSettingValueRange(10, 2000, 0) : new ProtocolSettingValueRange(0, 100, 1);

                case ProtocolSettingType.IntervalStepSize:
                    return intensityType == ProtocolIntensityType.Wattage ? new ProtocolSettingValueRange(0, 2000, 0) : new ProtocolSettingValueRange(0, 100, 1);

                case ProtocolSettingType.RecoveryIntensity:
                    return intensityType == ProtocolIntensityType.Wattage ? new ProtocolSettingValueRange(0, 2000, 0) : new ProtocolSettingValueRange(0, 100, 1);

                case ProtocolSettingType.StepDuration:
                case ProtocolSettingType.IntervalDuration:
                case ProtocolSettingType.RecoveryDuration:
                    // Step, interval and recovery durations use half-minute steps up to 5 minutes,
                    // then whole minutes up to 10, then 15 and 20.
                    return new ProtocolSettingValueRange(
                        new float[] {
                            0.5f, 1.0f, 1.5f, 2, 2.5f, 3.0f, 3.5f, 4, 4.5f, 5, 6, 7, 8, 9, 10, 15, 20
                        },
                        1);

                case ProtocolSettingType.RestingSettleInDuration:
                case ProtocolSettingType.RestingMeasurementDuration:
                    // Resting phases allow whole minutes from 5 to 10, or 15.
                    return new ProtocolSettingValueRange(
                        new float[] {
                            5, 6, 7, 8, 9, 10, 15
                        },
                        0);

                // Duration and any unlisted type get the widest list, which continues past 20 in
                // 5-minute steps up to 60.
                case ProtocolSettingType.Duration:
                default:
                    return new ProtocolSettingValueRange(
                        new float[] {
                            0.5f, 1.0f, 1.5f, 2, 2.5f, 3.0f, 3.5f, 4, 4.5f, 5, 6, 7, 8, 9, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55, 60
                        },
                        1);
            }
        }

        /// <summary>
        /// Returned by GetSettingGroup and named by GetSettingGroupName. None is the result for
        /// every setting outside a Bruce or BruceMod step stage, and its name is an empty string.
        /// </summary>
        public enum ProtocolSettingGroup
        {
            None,
            Stage1,
            Stage2,
            Stage3
        }
    }
}
