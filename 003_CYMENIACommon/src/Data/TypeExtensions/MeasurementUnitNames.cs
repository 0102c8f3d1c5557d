/*
 * Turns a MeasurementUnit into display text: either a compact symbol placed after a number, or a
 * spelled-out name for legends. Both methods are switches with fall-backs. The long form defers to
 * the short form for every unit it does not spell out, so each unit always yields some string.
 */
using System.Runtime.CompilerServices;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class MeasurementUnitNames
    {
        /// <summary>
        /// Short unit label that can be taken as "label"
        /// without any identifier or number in front of it.
        /// </summary>
        public static string GetShortLabel(this MeasurementUnit unit)
        {
            // The switch has no default. For any unit not listed, unit.ToString() after the switch
            // returns the enum member name, so such a unit shows its identifier rather than an
            // empty string.
            switch(unit)
            {
                case MeasurementUnit.Kilometers:
                    return "km";
                case MeasurementUnit.KilometersPerHour:
                    return "km/h";
                case MeasurementUnit.Miles:
                    return "mi";
                case MeasurementUnit.MilesPerHour:
                    return "mph";
                case MeasurementUnit.Watts:
                    return "W";
                case MeasurementUnit.Minutes:
                    return "min";
                case MeasurementUnit.Seconds:
                    return "sec";
                case MeasurementUnit.Milliseconds:
                    return "ms";
                case MeasurementUnit.Kilogram:
                    return "kg";
                case MeasurementUnit.Pound:
                    return "lb";
                case MeasurementUnit.BeatsPerMinute:
                    return "bpm";
                case MeasurementUnit.Liter:
                    return "L";
                case MeasurementUnit.LitersPerMinute:
                    return "L/min";
                case MeasurementUnit.MillilitersPerMinute:
                    return "mL/min";
                case MeasurementUnit.MillilitersPerKilogramPerMinute:
                    return "mL/kg/min";
                case MeasurementUnit.Percentage:
                    return "%";
                case MeasurementUnit.Hectopascal:
                    return "hPa";
                case MeasurementUnit.DegreesCelsius:
                    // The Celsius label is a plain "C" with no degree sign.
                    return "C";
                case MeasurementUnit.HumidityPercentage:
                    return "%RH";
                case MeasurementUnit.PartsPerMillion:
                    return "ppm";
                case MeasurementUnit.Ratio:
                    // Ratio yields a single space rather than an empty string. Inside the "{0}
                    // {1}" format of GetFormattedDisplayValue, this leaves two spaces after the
                    // number.
                    return " ";
                case MeasurementUnit.RRInterval:
                    return "R-R";
                case MeasurementUnit.RevolutionsPerMinute:
                    return "rpm";
                case MeasurementUnit.TotalHemoglobinConcentration:
                    return "THb";
                case MeasurementUnit.Degree:
                    return "deg";
                case MeasurementUnit.MillimolePerLitre:
                    return "mmol/L";
                case MeasurementUnit.DiffHemoglobinConcentration:
                    return "HbDiff";
                case MeasurementUnit.KilocaloriePerHour:
                    return "kcal/hr";
                case MeasurementUnit.KilocaloriePerMinute:
                    return "kcal/min";
                case MeasurementUnit.GramsPerMinute:
                    return "g/min";
                case MeasurementUnit.None:
                    // None yields an empty string, so a value formatted with its label ends in one
                    // trailing space.
                    return "";
            }

            return unit.ToString();
        }

        /// <summary>
        /// Long unit label, to be labeled
        /// with another identifier, such as legend.
        /// </summary>
        public static string GetLongLabel(this MeasurementUnit unit)
        {
            // Only distance, speed, power, time and weight units have spelled-out names here; None
            // still maps to an empty string.
            switch(unit)
            {
                case MeasurementUnit.Kilometers:
                    return "Kilometers";

                case MeasurementUnit.KilometersPerHour:
                    return "Kilometers per Hour";

                case MeasurementUnit.Miles:
                    return "Miles";

                case MeasurementUnit.MilesPerHour:
                    return "Miles per Hour";

                case MeasurementUnit.Watts:
                    return "Watts";

                case MeasurementUnit.Minutes:
                    return "Minutes";

                case MeasurementUnit.Seconds:
                    return "Seconds";

                case MeasurementUnit.Milliseconds:
                    return "Milliseconds";

                case MeasurementUnit.Kilogram:
                    return "Kilograms";

                case MeasurementUnit.Pound:
                    return "Pounds";

                case MeasurementUnit.None:
                    return "";

            }

            // Every other unit reuses the short symbol. For example, LitersPerMinute gives
            // "L/min", Ratio gives a single space, and a unit missing from both switches gives its
            // enum name.
            return unit.GetShortLabel();
        }
    }
}
