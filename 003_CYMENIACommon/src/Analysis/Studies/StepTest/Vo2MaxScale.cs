/*
 * Places a VO2max value on a scale of ranges built for one sex and age, with one range per value
 * of the range-type enum. It picks the range containing the value, falling back to the first or
 * last range when the value lies below or above all of them. It then derives a percentile clamped
 * to 0–100, and formats values for display.
 */
namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using CYMENIA.Common.Data;

    public class Vo2MaxScale
    {
        public readonly List<Vo2MaxScaleRange> Ranges = new List<Vo2MaxScaleRange>();
        public readonly Vo2MaxScaleRange CurrentRange;
        public readonly double Vo2Max;
        public readonly double Vo2MaxPercent;
        /// <summary>
        /// Returns an empty string for NaN and one decimal otherwise, so 47.26 becomes "47.3".
        /// </summary>
        public string Vo2MaxString => double.IsNaN(this.Vo2Max) ? string.Empty : Math.Round(this.Vo2Max, 1).ToString();
        /// <summary>
        /// Zero and negative values both show as "0%".
        /// </summary>
        public string Vo2MaxPercentString => this.Vo2MaxPercent <= 0 ? "0%" : $"{this.Vo2MaxPercent}%";

        public Vo2MaxScale(double vo2Max, AthleteSex sex, int age)
        {
            this.Vo2Max = vo2Max;

            // Create default values for each range
            var enumValues = Enum.GetValues(typeof(Vo2MaxScaleRangeType));
            // Ranges follow the enum's value order. GetRange returns the first and last entries
            // for out-of-scale values, so this order decides those fallbacks.
            foreach (Vo2MaxScaleRangeType rangeType in enumValues)
            {
                this.Ranges.Add(new Vo2MaxScaleRange(rangeType, sex, age));
            }

            this.CurrentRange = GetRange(this.Vo2Max, this.Ranges);

            this.Vo2MaxPercent = CalculateVo2Percent(this.Vo2Max, this.CurrentRange);
        }

        public static Vo2MaxScaleRange GetRange(double vo2Max, List<Vo2MaxScaleRange> collection)
        {
            // A NaN VO2max or an empty collection yields no range, and CalculateVo2Percent then
            // treats a null range as 0.
            if (collection == null || collection.Count == 0 || double.IsNaN(vo2Max))
            {
                return null;
            }

            // for each range determine where vo2 lies
            foreach (Vo2MaxScaleRange range in collection)
            {
                if (range == null)
                {
                    // A null entry ends the search with null, even if a later range would match.
                    return null;
                }

                // The lower bound X is inclusive and the upper bound Y is exclusive, and the first
                // match wins. For X = 40 and Y = 45, 40 matches but 45 does not.
                if (range.Vo2Range.Y > vo2Max && range.Vo2Range.X <= vo2Max)
                {
                    return range;
                }
            }

            // Doesn't fall within any of the ranges
            var minRange = collection.Min(range => range.Vo2Range.X);
            var maxRange = collection.Max(range => range.Vo2Range.Y);

            // If the range is better than any of the values, use the last one
            if (vo2Max > maxRange)
            {
                // A value exactly equal to the highest upper bound is not greater than it, so
                // unless another range covers it, it falls through to null. Values in gaps between
                // ranges also end up as null.
                return collection[collection.Count - 1];
            }
            else if (vo2Max < minRange)
            {
                return collection[0];
            }

            return null;
        }

        /// <summary>
        /// Calculate the VO2 Percentile.
        /// </summary>
        /// <param name="vo2MaxValue">The VO2_max value (ml/kg/min).</param>
        /// <param name="range">The range associated with the vo2MaxValue.</param>
        /// <returns>The percentile, if NaN then a zero value resolution is set.</returns>
        private static double CalculateVo2Percent(double vo2MaxValue, Vo2MaxScaleRange range)
        {
            // NaN and zero both give a 0 percentile before any range lookup.
            if (double.IsNaN(vo2MaxValue) || Math.Abs(vo2MaxValue) <= double.Epsilon)
            {
                return 0.0;
            }

            var percVO2Max = range == null ? 0 : range.GetVo2Percentile(vo2MaxValue);

            // Clamps to 0–100 and rounds to a whole number with the default to-even rounding. So
            // 103.4 becomes 100, 57.5 becomes 58 and 56.5 becomes 56.
            return Math.Round(Math.Min(Math.Max(percVO2Max, 0.0), 100));
        }

        public string GetRangesString()
        {
            if (this.Ranges == null || this.Ranges.Count == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            // Writes one line per range using each range's ToString.
            foreach (var range in this.Ranges)
            {
                sb.AppendLine(range.ToString());
            }

            return sb.ToString();
        }
    }
}
