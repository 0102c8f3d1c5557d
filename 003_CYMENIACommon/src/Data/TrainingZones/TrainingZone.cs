/*
 * Immutable value type for one training zone: its type, heart rate, Vo2, VCo2, intensity with its
 * unit, and calories, rounded when constructed. Text output takes its labels from
 * TrainingZoneFormatter, and equality compares every field, using DoubleEquals for the doubles.
 */
using System;
using System.Text;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.TrainingZones
{
    public struct TrainingZone : IEquatable<TrainingZone>
    {
        /// <summary>
        /// Never assigned, so every field holds its default: zero for each number and the zero
        /// value of each enum.
        /// </summary>
        public static readonly TrainingZone Default;

        static TrainingZone()
        {
        }

        /// <summary>
        /// Values are rounded before they are stored, so equality and output only ever see rounded
        /// values: heart rate and calories to one decimal, Vo2, VCo2 and intensity to two. For
        /// example, an hr of 142.46 is stored as 142.5.
        /// </summary>
        public TrainingZone(TrainingZoneTypes type, double hr, double vo2, double cal, double intensity,
            MeasurementUnit intensityUnit, double vco2)
        {
            ZoneType = type;
            IntensityUnit = intensityUnit;
            HeartRate = Math.Round(hr, 1);
            Vo2 = Math.Round(vo2, 2);
            VCo2 = Math.Round(vco2, 2);
            Intensity = Math.Round(intensity, 2);
            Calories = Math.Round(cal, 1);
        }

        public string GetIntensityTitle()
        {
            var formatter = new TrainingZoneFormatter(this);
            return formatter.GetIntensityTitle();
        }

        /// <summary>
        /// Writes the formatter's title line, then three label and value rows, separated by tabs,
        /// for heart rate, intensity and calories.
        /// </summary>
        public override string ToString()
        {
            var formatter = new TrainingZoneFormatter(this);
            var sb = new StringBuilder();
            sb.AppendLine(formatter.GetTitle());
            var intensityTitle = formatter.GetIntensityTitle();
            var intensity = Intensity;
            var calories = Math.Round(Calories, 1);
            // Heart rate is printed as a whole number using Math.Round's default to-even midpoint
            // rule, so a stored 142.5 prints as 142.
            sb.Append(string.Format("{0}\t{1}\n{2}\t{3}\n{4}\t{5}",
                formatter.GetHrTitle(), Math.Round(HeartRate),
                intensityTitle, intensity,
                formatter.GetCalTitle(), calories));
            return sb.ToString();
        }

        public readonly TrainingZoneTypes ZoneType;
        public readonly MeasurementUnit IntensityUnit;
        public readonly double HeartRate;
        public readonly double Vo2;
        public readonly double VCo2;
        public readonly double Intensity;
        public readonly double Calories;

        public bool Equals(TrainingZone other)
        {
            return
                   ZoneType == other.ZoneType &&
                   HeartRate.DoubleEquals(other.HeartRate) &&
                   Vo2.DoubleEquals(other.Vo2) &&
                   VCo2.DoubleEquals(other.VCo2) &&
                   Intensity.DoubleEquals(other.Intensity) &&
                   Calories.DoubleEquals(other.Calories) &&
                   IntensityUnit == other.IntensityUnit;
        }
        public override bool Equals(object obj)
        {
            return obj is TrainingZone && Equals((TrainingZone)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only the zone type, heart rate and Vo2, which are a subset of the fields that
            // Equals compares.
            return HashCode.Combine(ZoneType, HeartRate, Vo2);
        }

        public static bool operator ==(TrainingZone lhs, TrainingZone rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(TrainingZone lhs, TrainingZone rhs)
        {
            return !(lhs.Equals(rhs));
        }
    }
}
