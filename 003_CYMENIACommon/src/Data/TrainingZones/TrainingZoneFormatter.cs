/*
 * Turns one training zone into display text: column titles with units, plus rounded heart rate,
 * intensity and calorie values. NaN values become empty strings, so unknown figures show as blank
 * cells. Intensity precision and title follow the zone's measurement unit: speed units show one
 * decimal and every other unit shows whole numbers.
 */
using System;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Data.TrainingZones
{
    public class TrainingZoneFormatter
    {
        private readonly TrainingZone _zone;

        public TrainingZoneFormatter(TrainingZone zone)
        {
            _zone = zone;
        }

        public string GetHrTitle()
        {
            return "Heart Rate [bpm]";
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 142.5 shows as 142 and 143.5 as 144.
        /// </summary>
        public string GetHrString()
        {
            string valueString;
            if (double.IsNaN(_zone.HeartRate))
            {
                valueString = "";
            }
            else
            {
                valueString = Math.Round(_zone.HeartRate).ToString();
            }

            return valueString;
        }

        public string GetIntensityTitle()
        {
            return GetIntensityTitleAndUnitsString(_zone.IntensityUnit);
        }

        public string GetIntensityString()
        {
            string valueString;
            if (double.IsNaN(_zone.Intensity))
            {
                valueString = "";
            }
            else
            {
                var decimals = GetIntensityDecimals(_zone.IntensityUnit);
                // For example, 8.46 km/h rounds to 8.5, while 152.6 W rounds to 153. The
                // interpolation uses the current culture, so the decimal separator may be a comma.
                valueString = $"{Math.Round(_zone.Intensity, decimals)}";
            }

            return valueString;
        }

        /// <summary>
        /// Only the two speed units get one decimal, matching ProtocolIntensityTypeHelper's display
        /// decimals for speed.
        /// </summary>
        private int GetIntensityDecimals(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Any unknown zone type shares the Warm Up title with VeryLight.
        /// </summary>
        public string GetTitle()
        {
            switch (_zone.ZoneType)
            {
                case TrainingZoneTypes.VeryLight:
                    return "Warm Up";
                case TrainingZoneTypes.Light:
                    return "Fat Burning";
                case TrainingZoneTypes.Moderate:
                    return "Endurance";
                case TrainingZoneTypes.Vigorous:
                    return "Vigorous";
                case TrainingZoneTypes.Maximal:
                    return "Maximal";
                default:
                    return "Warm Up";
            }
        }

        public string GetCalTitle()
        {
            return "Calories [kcal/hr]";
        }

        public string GetCalString()
        {
            string valueString;
            if (double.IsNaN(_zone.Calories))
            {
                valueString = "";
            }
            else
            {
                // Same whole-number, banker's rounding as heart rate.
                valueString = $"{Math.Round(_zone.Calories)}";
            }

            return valueString;
        }

        /// <summary>
        /// Builds "Title [units]": the title comes from the unit's category, and the units text
        /// comes from the unit's GetShortLabel.
        /// </summary>
        private string GetIntensityTitleAndUnitsString(MeasurementUnit unit)
        {
            var title = GetIntensityTitleString(unit);
            var units = GetIntensityUnitString(unit);
            return $"{title} [{units}]";
        }

        private string GetIntensityTitleString(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return "Speed";
                case MeasurementUnit.Watts:
                    return "Power";
                default:
                    // Units without a dedicated title fall back to the enum member name.
                    return unit.ToString();
            }
        }

        private string GetIntensityUnitString(MeasurementUnit unit)
        {
            return unit.GetShortLabel();
        }

    }
}
