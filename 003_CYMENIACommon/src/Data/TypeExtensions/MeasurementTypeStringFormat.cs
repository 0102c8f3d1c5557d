/*
 * Turns raw double values into display text for each measurement type. FormattedValue shows time
 * types as clock strings, shows PhaseType as a phase name, and formats everything else with the
 * custom numeric format from ValueFormat. FormattedValueForDataTable does not use ValueFormat: it
 * picks a format from MeasurementTypeDecimals.Decimals and writes PhaseType as a plain number.
 * Both paths call double.ToString with a format string, so the current culture sets the decimal
 * separator.
 */
using System;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class MeasurementTypeStringFormat
    {
        public static string FormattedValue(this MeasurementType measurementType, double value)
        {
            switch (measurementType)
            {
                case MeasurementType.Elapsed:
                case MeasurementType.RemainingStepTime:
                    // The value is read as a count of seconds.
                    var ts = TimeSpan.FromSeconds(value);
                    // Only durations longer than one hour take this branch; exactly 3600 seconds
                    // uses the mm:ss format. TrimStart removes leading zeros only, so 3725 seconds
                    // turns "01:02:05" into "1:02:05".
                    if (ts.TotalHours > 1.0)
                    {
                        return ts.ToString("hh\\:mm\\:ss").TrimStart(new char[] { '0' });
                    }
                    // For example, 125 seconds gives "02:05".
                    return ts.ToString("mm\\:ss");
                case MeasurementType.PhaseType:
                    // The value passes through an int cast first, so any fractional part is
                    // dropped before it is read as a phase.
                    return ProtocolPhaseNames.DisplayName((ProtocolPhaseType) (int)value);
            }
            return value.ToString(ValueFormat(measurementType));
        }

        /// <summary>
        /// Returns a .NET custom numeric format for a type, with "0.00" for any type not listed.
        /// "0" rounds to a whole number (a heart rate of 72.6 shows as "73"). "0.#" shows one
        /// decimal only when it is not zero: 12.0 shows as "12" and 12.34 as "12.3".
        /// </summary>
        public static string ValueFormat(this MeasurementType measurementType)
        {
            var format = string.Empty;
            switch(measurementType)
            {
                case MeasurementType.Longitude:
                case MeasurementType.Latitude:
                    format = "0.0000";
                    break;
                case MeasurementType.SmO2:
                    format = "0.0";
                    break;
                case MeasurementType.THb:
                    format = "0.00";
                    break;
                case MeasurementType.OxygenConsumption:
                case MeasurementType.CarbonDioxideProduction:
                case MeasurementType.OxygenSensorHumidity:
                case MeasurementType.HeartRate:
                case MeasurementType.HeartRRInterval:
                case MeasurementType.Cadence:
                case MeasurementType.CyclingPower:
                case MeasurementType.StepPowerIntensity:
                case MeasurementType.FutureStepPowerIntensity:
                case MeasurementType.OxygenConsumptionCalorie:
                case MeasurementType.HeartRateVariability:
                    format = "0";
                    break;
                case MeasurementType.RespiratoryFrequency:
                case MeasurementType.TidalVolume:
                case MeasurementType.Ventilation:
                case MeasurementType.OxygenConsumptionByWeight:
                case MeasurementType.CarbonDioxideProductionByWeight:
                case MeasurementType.FractionOfExpiredOxygen:
                case MeasurementType.FractionOfExpiredCO2:
                case MeasurementType.AmbientPressure:
                case MeasurementType.FlowSensorTemp:
                case MeasurementType.Speed:
                case MeasurementType.StepSpeedIntensity:
                case MeasurementType.FutureStepSpeedIntensity:
                    format = "0.0";
                    break;

                 case MeasurementType.Lactate:
                 case MeasurementType.RPE:
                 case MeasurementType.Inclination:
                 case MeasurementType.FutureStepInclination:
                 case MeasurementType.StepInclination:
                    format = "0.#";
                    break;

                case MeasurementType.TSI:
                case MeasurementType.HbDiff:
                    {
                        format = "0";
                        break;
                    }

                default:
                    format = "0.00";
                    break;
            }
            return format;
        }

        public static string FormattedValueForDataTable(this MeasurementType measurementType, double value)
        {
            // This path writes the phase as its raw number, not as the name that FormattedValue
            // gives. Elapsed and RemainingStepTime are also not turned into clock strings here.
            if (measurementType == MeasurementType.PhaseType)
            {
                return value.ToString();
            }
            else
            {
                // A decimal count from 0 to 4 maps to that many fixed places. Any other count
                // falls back to two, so a count of 5 gives "0.00".
                var format = MeasurementTypeDecimals.Decimals(measurementType) switch
                {
                    0 => "0",
                    1 => "0.0",
                    2 => "0.00",
                    3 => "0.000",
                    4 => "0.0000",
                    _ => "0.00",
                };
                return value.ToString(format);
            }
        }
    }
}
