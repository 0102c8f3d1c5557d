/*
 * Maps measurement types and protocol fields to the unit their values are stored in and the unit
 * they are shown in, then converts or formats values between the two. Display lookups first read
 * the user's per-type choice from ConfigurationManager.Current.DisplayMeasurementUnits and fall
 * back to the stored unit when none is set. Formatting and series conversion both resolve the two
 * units and then pass values through MeasurementUnitConverter.
 */
using System;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using System.Globalization;

namespace CYMENIA.IO
{
    public static class DisplayMeasurementUnitHelper
    {
        public static MeasurementUnit GetInternalMeasurementUnit(MeasurementType type)
        {
            return MeasurementTypeUnits.DefaultUnits(type);
        }

        /// <summary>
        /// The unit a protocol setting is stored in: watts or km/h for intensities, minutes for
        /// durations, percent for inclines.
        /// </summary>
        public static MeasurementUnit GetInternalMeasurementUnit(ProtocolIntensityType intensityType, ProtocolSettingType type)
        {
            return MeasurementTypeUnits.DefaultUnits(intensityType, type);
        }

        /// <summary>
        /// Mass fields follow the user's weight unit.
        /// </summary>
        public static MeasurementUnit GetInternalMeasurementUnit(ProtocolIntensityType intensityType, WeightUnit userWeightUnit, ProtocolMetaFieldType type)
        {
            return MeasurementTypeUnits.DefaultUnits(intensityType, userWeightUnit, type);
        }

        /// <summary>
        /// A configured unit wins, and the stored unit is used when the configuration has no entry
        /// for this type.
        /// </summary>
        public static MeasurementUnit GetDisplayMeasurementUnit(MeasurementType type)
        {
            var unit = GetConfiguredDisplayMeasurementUnit(type);
            if (unit == MeasurementUnit.None) {
                unit = GetInternalMeasurementUnit(type);
            }
            return unit;
        }

        /// <summary>
        /// Intensity settings take the user's configured unit for power or speed, so they can
        /// differ from the internal unit; all others display in their internal unit.
        /// </summary>
        public static MeasurementUnit GetDisplayMeasurementUnit(ProtocolIntensityType intensityType, ProtocolSettingType type)
        {
            // Only settings that map to a measurement type, such as power or speed intensities,
            // can pick up a user-configured unit; any other setting goes straight to its stored
            // unit.
            var target = ProtocolSettingValues.SettingTargetMeasurementType(intensityType, type);
            if (target != MeasurementType.None) {
                var unit = GetConfiguredDisplayMeasurementUnit(target);
                if (unit != MeasurementUnit.None) {
                    return unit;
                }
            }

            return GetInternalMeasurementUnit(intensityType, type);
        }

        /// <summary>
        /// Meta fields never consult the display configuration, so the display unit is always the
        /// same as the stored unit.
        /// </summary>
        public static MeasurementUnit GetDisplayMeasurementUnit(ProtocolIntensityType intensityType, WeightUnit userWeightUnit, ProtocolMetaFieldType type)
        {
            return GetInternalMeasurementUnit(intensityType, userWeightUnit, type);
        }

        private static MeasurementUnit GetConfiguredDisplayMeasurementUnit(MeasurementType type)
        {
            // A missing key comes back as MeasurementUnit.None, which the callers treat as "not
            // configured".
            if (!ConfigurationManager.Current.DisplayMeasurementUnits.TryGetValue(type, out var unit)) {
                return MeasurementUnit.None;
            }
            return unit;
        }

        /// <summary>
        /// Converts the stored value into the display unit, rounds it to the setting's configured
        /// number of decimals and appends the unit's short label.
        /// </summary>
        public static string GetFormattedDisplayValue(this IProtocolSetting setting, ProtocolIntensityType intensityType)
        {
            var internalUnit = GetInternalMeasurementUnit(intensityType, setting.Type);
            var displayUnit = GetDisplayMeasurementUnit(intensityType, setting.Type);
            var value = setting.Value;
            var displayValue = MeasurementUnitConverter.Convert(internalUnit, displayUnit, value);
            var displayAbbreviation = displayUnit.GetShortLabel();
            var decimalPlaces = ProtocolSettingValues.GetSettingValues(intensityType, setting.Type).ValueDecimals;
            var format = CultureInfo.InvariantCulture.NumberFormat;
            // Invariant "N" formatting inserts commas, so the group separator is stripped: 1234.56
            // with one decimal gives "1,234.6", which becomes "1234.6".
            var valueToDisplay = displayValue.ToString("N"+decimalPlaces, CultureInfo.InvariantCulture).Replace(format.NumberGroupSeparator, string.Empty);
            return string.Format("{0} {1}", valueToDisplay, displayAbbreviation);
        }

        /// <summary>
        /// Returns a converted copy of the series in the display unit, keeping the channel and
        /// type.
        /// </summary>
        public static MeasurementData ConvertInternalToDisplay(MeasurementData data)
        {
            var internalUnit = GetInternalMeasurementUnit(data.MeasurementType);
            var displayUnit = GetDisplayMeasurementUnit(data.MeasurementType);

            var newData = data;
            // When both units match, the same instance is returned rather than a copy, so changes
            // to the result also reach the input.
            if (internalUnit != displayUnit) {
                newData = new MeasurementData(data.MeasurementChannel, data.MeasurementType, displayUnit);
                var enumerator = data.GetEnumerator();
                while (enumerator.MoveNext()) {
                    // Each point keeps its time and has only its value converted.
                    newData.Add(new MeasurementDataPoint(enumerator.Current.Time, MeasurementUnitConverter.Convert(internalUnit, displayUnit, enumerator.Current.Value), true));
                }
            }

            return newData;
        }
    }
}
