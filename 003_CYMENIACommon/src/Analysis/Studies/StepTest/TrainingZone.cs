/*
 * Builds five exercise training zones from a maximal oxygen uptake and three linear relationships,
 * and formats each zone as display text. TrainingZones walks the zone types in order, giving the
 * first the LeftMost position, the last RightMost and the rest Middle. Each TrainingZone scales
 * fixed uptake fractions by the maximum and maps both ends through the heart-rate, load and
 * calorie relationships. It then rounds and snaps those values to display steps. The position
 * decides whether text shows an upper bound, a lower bound or a full range, and whether titles
 * carry units.
 */
using System;
using System.Text;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    public enum TrainingZoneTypes
    {
        VeryLight = 0,
        Light,
        Moderate,
        Vigorous,
        Maximal,
    }

    public enum TrainingZonePosition
    {
        LeftMost = 0,
        Middle = 1,
        RightMost = 2
    }

    public class TrainingZone  
    {
        /// <summary>
        /// Bounds are fractions of the maximal uptake, and each zone's max equals the next zone's
        /// min, so the five zones cover 0 to 1 with shared edges.
        /// </summary>
        private const double Zone1Min = 0.00; private const double Zone1Max = 0.37;
        private const double Zone2Min = 0.37; private const double Zone2Max = 0.45;
        private const double Zone3Min = 0.45; private const double Zone3Max = 0.64;
        private const double Zone4Min = 0.64; private const double Zone4Max = 0.91;
        private const double Zone5Min = 0.91; private const double Zone5Max = 1.00;

        public readonly TrainingZoneTypes ZoneType;
        public readonly TrainingZonePosition Position;

        /// <summary>
        /// Each PointValue holds a zone's lower end in X and its upper end in Y, not a coordinate
        /// pair.
        /// </summary>
        public readonly PointValue Hr, Vo2, Intensity, Load, Cal;

        /// <summary>
        /// The unit of the load axis, which picks the snapping step, the decimal count and the
        /// labels used for Intensity.
        /// </summary>
        public readonly MeasurementUnit IntensityUnit;
        
        /// <summary>
        /// The vo2Max argument is the maximal uptake, while the local vo2Max_ is the zone's upper
        /// fraction, not an uptake.
        /// </summary>
        public TrainingZone(TrainingZoneTypes type, TrainingZonePosition position, double vo2Max, LinearRelationship vo2ToHr, LinearRelationship vo2ToLoad, LinearRelationship vo2ToCal, MeasurementUnit unit)
        {
            ZoneType = type;
            Position = position;
            this.IntensityUnit = unit;

            double vo2Min, vo2Max_;
            switch (ZoneType)
            {
                case TrainingZoneTypes.VeryLight:
                    vo2Min = Zone1Min; vo2Max_ = Zone1Max;
                    break;
                case TrainingZoneTypes.Light:
                    vo2Min = Zone2Min; vo2Max_ = Zone2Max;
                    break;
                case TrainingZoneTypes.Moderate:
                    vo2Min = Zone3Min; vo2Max_ = Zone3Max;
                    break;
                case TrainingZoneTypes.Vigorous:
                    vo2Min = Zone4Min; vo2Max_ = Zone4Max;
                    break;
                // Any value outside the five named types falls back to the Maximal bounds.
                case TrainingZoneTypes.Maximal: default:
                    vo2Min = Zone5Min; vo2Max_ = Zone5Max;
                    break;
            }

            // For example, vo2Max 40 in the Moderate zone gives 0.45 * 40 = 18 and 0.64 * 40 =
            // 25.6.
            PointValue vo2range = new PointValue(vo2Min * vo2Max, vo2Max_ * vo2Max);

            Vo2 = vo2range;
            // Both ends of the uptake range go through each relationship's GetY, and the load
            // relationship fills the Intensity field.
            Hr = new PointValue(vo2ToHr.GetY(vo2range.X), vo2ToHr.GetY(vo2range.Y));
            Intensity = new PointValue(vo2ToLoad.GetY(vo2range.X), vo2ToLoad.GetY(vo2range.Y));
            Cal = new PointValue(vo2ToCal.GetY(vo2range.X), vo2ToCal.GetY(vo2range.Y));

            // Heart rate snaps to whole beats and calories to multiples of 10, while Vo2 is kept
            // unrounded.
            Hr = ResolveAndRoundPoint(Hr, 1, 0);
            Intensity = ResolveAndRoundPoint(Intensity, GetIntensityResolution(IntensityUnit), GetIntensityDecimals(IntensityUnit));
            Cal = ResolveAndRoundPoint(Cal, 10, 0);
        }

        // Rounds a point to the given number of decimals, then snaps it to the closest multiple of the resolution
        private PointValue ResolveAndRoundPoint(PointValue pt, double resolution = 1, int decimals = 0)
        {
            // A NaN at either end returns the point unchanged, and the string methods later turn
            // that into empty text.
            if (double.IsNaN(pt.X) || double.IsNaN(pt.Y))
                return pt;
            // Resolve point
            double x1 = Math.Round(pt.X, decimals);
            double x2 = Math.Round(pt.Y, decimals);
            // For example, in km/h 7.33 stays 7.33 after two-decimal rounding, 7.33 / 0.25 = 29.32
            // rounds to 29, giving 7.25; in watts 123 becomes 123 / 5 = 24.6, rounded to 25,
            // giving 125. Exact halves round away from zero here, while the first rounding uses
            // the default to-even rule.
            double x = (((int)Math.Round(x1 / resolution, MidpointRounding.AwayFromZero)) * resolution);
            double y = (((int)Math.Round(x2 / resolution, MidpointRounding.AwayFromZero)) * resolution);
            return new PointValue(x, y);
        }

        /// <summary>
        /// Speed units show two decimals, and every other unit, watts included, shows whole
        /// numbers.
        /// </summary>
        public static int GetIntensityDecimals(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Speeds snap to quarter steps and any other unit to steps of 5, which fits the decimal
        /// counts from GetIntensityDecimals.
        /// </summary>
        public static double GetIntensityResolution(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return 0.25;
                default:
                    return 5;
            }
        }

        /// <summary>
        /// Only the LeftMost zone's title carries the unit in brackets.
        /// </summary>
        public string GetHrTitle()
        {
            if (Position == TrainingZonePosition.LeftMost)
                return "Heart Rate [bpm]";
            return "Heart Rate";
        }
        /// <summary>
        /// LeftMost shows only the upper bound, RightMost only the lower bound and Middle the full
        /// range, and a NaN at either end gives an empty string.
        /// </summary>
        public string GetHrString()
        {
            if (double.IsNaN(Hr.X) || double.IsNaN(Hr.Y))
                return "";
            switch (Position)
            {
                case TrainingZonePosition.LeftMost:
                    return $"< {Math.Round(Hr.Y)}";
                case TrainingZonePosition.Middle:
                    return $"{Math.Round(Hr.X)} - {Math.Round(Hr.Y)}";
                default:
                    return $"> {Math.Round(Hr.X)}";
            }
        }

        public string GetIntensityTitle()
        {
            // As with heart rate, the unit appears only for the LeftMost zone.
            return Position == TrainingZonePosition.LeftMost ? GetIntensityTitleAndUnitsString(IntensityUnit) : $"{GetIntensityTitleString(IntensityUnit)}";
        }
        public string GetIntensityString()
        {
            if (double.IsNaN(Intensity.X) || double.IsNaN(Intensity.Y))
                return "";
            // Uses the same decimal count the constructor used when it snapped the value.
            int decimals = GetIntensityDecimals(IntensityUnit);
            switch (Position)
            {
                case TrainingZonePosition.LeftMost:
                    return $"< {Math.Round(Intensity.Y, decimals)}";
                case TrainingZonePosition.Middle:
                    return $"{Math.Round(Intensity.X, decimals)} - {Math.Round(Intensity.Y, decimals)}";
                default:
                    return $"> {Math.Round(Intensity.X, decimals)}";
            }
        }

        /// <summary>
        /// The title depends on the zone type alone, not its position, and any unknown type falls
        /// back to Warm Up.
        /// </summary>
        public string GetTitle()
        {
            switch (ZoneType)
            {
                case TrainingZoneTypes.Light:
                    return "Fat Burning";
                case TrainingZoneTypes.Moderate:
                    return "Endurance";
                case TrainingZoneTypes.Vigorous:
                    return "Vigorous";
                case TrainingZoneTypes.Maximal:
                    return "Maximal";
                case TrainingZoneTypes.VeryLight:
                default:
                    return "Warm Up";
            }
        }
        /// <summary>
        /// Zone numbers run 1 to 5 in enum order.
        /// </summary>
        public string GetSubtitle()
        {
            switch (ZoneType)
            {
                case TrainingZoneTypes.Light:
                    return "Zone 2";
                case TrainingZoneTypes.Moderate:
                    return "Zone 3";
                case TrainingZoneTypes.Vigorous:
                    return "Zone 4";
                case TrainingZoneTypes.Maximal:
                    return "Zone 5";
                case TrainingZoneTypes.VeryLight:
                default:
                    return "Zone 1";
            }
        }

        public string GetCalTitle()
        {
            if (Position == TrainingZonePosition.LeftMost)
                return "Calories [kcal/hr]";
            return "Calories";
        }
        /// <summary>
        /// Uses the same bound-by-position layout as GetHrString, applied to the snapped calorie
        /// values.
        /// </summary>
        public string GetCalString()
        {
            if (double.IsNaN(Cal.X) || double.IsNaN(Cal.Y))
                return "";
            switch (Position)
            {
                case TrainingZonePosition.LeftMost:
                    return $"< {Math.Round(Cal.Y)}";
                case TrainingZonePosition.Middle:
                    return $"{Math.Round(Cal.X)} - {Math.Round(Cal.Y)}";
                default:
                    return $"> {Math.Round(Cal.X)}";
            }
        }

        /// <summary>
        /// For example, watts gives Power followed by the unit's short label in square brackets.
        /// </summary>
        public static string GetIntensityTitleAndUnitsString(MeasurementUnit unit)
        {
            string title = GetIntensityTitleString(unit);
            string units = GetIntensityUnitString(unit);
            return $"{title} [{units}]";
        }
        /// <summary>
        /// Units other than the two speeds and watts use the enum member's name as the title.
        /// </summary>
        public static string GetIntensityTitleString(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return "Speed";
                case MeasurementUnit.Watts:
                    return "Power";
                default:
                    return unit.ToString();
            }
        }
        public static string GetIntensityUnitString(MeasurementUnit unit)
        {
            return unit.GetShortLabel();
        }

        /// <summary>
        /// Writes the title, the subtitle, then heart-rate, intensity and calorie rows, with a tab
        /// between each row's title and value, in the same bound-by-position layout as the string
        /// methods.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetTitle());
            sb.AppendLine(GetSubtitle());

            int intensityDecimals = GetIntensityDecimals(IntensityUnit);
            string intensityLabel = GetIntensityTitle();
            double intensityMin = Intensity.X, intensityMax = Intensity.Y;
            // loadMin and loadMax hold calorie values rounded with the intensity unit's decimal
            // count.
            double loadMin = Math.Round(Cal.X, intensityDecimals);
            double loadMax = Math.Round(Cal.Y, intensityDecimals);

            switch (Position)
            {
                case TrainingZonePosition.LeftMost:
                    sb.Append($"{GetHrTitle()}\t< {Math.Round(Hr.Y)}\n" +
                        $"{intensityLabel}\t< {intensityMax}\n" +
                        $"{GetCalTitle()}\t< {loadMax}");
                    break;
                case TrainingZonePosition.Middle:
                    sb.Append($"{GetHrTitle()}\t{Math.Round(Hr.X)} - {Math.Round(Hr.Y)}\n" +
                        $"{intensityLabel}\t{intensityMin} - {intensityMax}\n" +
                        $"{GetCalTitle()}\t{loadMin} - {loadMax}");
                    break;
                default:
                    sb.Append($"{GetHrTitle()}\t> {Math.Round(Hr.X)}\n" +
                        $"{intensityLabel}\t> {intensityMin}\n" +
                        $"{GetCalTitle()}\t> {loadMin}");
                    break;
            }
            return sb.ToString();
        }

    }

    /// <summary>
    /// A list holding one zone per zone type, all built in the constructor.
    /// </summary>
    public class TrainingZones : System.Collections.Generic.List<TrainingZone>
    {
        public TrainingZones(double vo2Max, LinearRelationship vo2ToHr, LinearRelationship vo2ToLoad, LinearRelationship vo2ToCal, MeasurementUnit unit)
        {
            // Without the heart rate, load or calorie relationships, or with no uptake value, the
            // list stays empty.
            if (vo2ToHr == null || vo2ToLoad == null || vo2ToCal == null || double.IsNaN(vo2Max))
                return;
            // Enum.GetValues returns the types sorted by value, so zones run from VeryLight to
            // Maximal and positions follow that order.
            TrainingZoneTypes[] zoneTypes = (TrainingZoneTypes[])Enum.GetValues(typeof(TrainingZoneTypes));
            for (int i = 0; i < zoneTypes.Length; i++)
            {
                TrainingZonePosition pos = TrainingZonePosition.Middle;
                if (i == 0)
                    pos = TrainingZonePosition.LeftMost;
                else if (i == (zoneTypes.Length - 1))
                    pos = TrainingZonePosition.RightMost;
                // Every zone shares the same uptake maximum, relationships and unit.
                Add(new TrainingZone(zoneTypes[i], pos, vo2Max, vo2ToHr, vo2ToLoad, vo2ToCal, unit));
            }
        }
    }

}
