/*
 * Holds one threshold point of a test: its time, heart rate, VO2, VCO2, intensity and a calorie
 * value derived from the two gas values. Every value is rounded and clamped to at least zero once,
 * in the constructor, and never changes after that. Equality compares all six stored values
 * through MathUtil.DoubleEquals.
 */
using System;
using CYMENIA.Common.Analysis.Studies.Calories;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data
{
    public struct Threshold : IEquatable<Threshold>
    {
        /// <summary>
        /// Built from all zeros, so its calorie value is whatever the converter gives for zero gas
        /// values, clamped to at least zero.
        /// </summary>
        public static readonly Threshold Zero = new Threshold(0, 0, 0, 0, 0);

        /// <summary>
        /// Forwards TotalSeconds, so both constructors share the same rounding and clamping.
        /// </summary>
        public Threshold(TimeSpan time, double heartRateValue, double vO2Value, double intensityValue, double vCO2Value)
            : this(time.TotalSeconds, heartRateValue, vO2Value, intensityValue, vCO2Value)
        {
        }

        public Threshold(double timeInSeconds, double heartRateValue, double vO2Value, double intensityValue, double vCO2Value)
        {
            // Rounding happens before clamping, so −3.456 s becomes −3.46 and then 0.
            TimeInSeconds = Math.Max(0, Math.Round(timeInSeconds, 2));
            // Heart rate is rounded to a whole number, for example 142.6 becomes 143.
            HeartRateValue = Math.Max(0, Math.Round(heartRateValue));
            VO2Value = Math.Max(0, Math.Round(vO2Value, 2));
            VCO2Value = Math.Max(0, Math.Round(vCO2Value, 2));
            IntensityValue = Math.Max(0, Math.Round(intensityValue, 2));
            // Calories are computed from the unrounded vO2Value and vCO2Value arguments, not from
            // the rounded properties, and then rounded to a whole number.
            CalorieValue = Math.Max(0, Math.Round(CaloriesConverter.Vo2ToCalories(vO2Value, vCO2Value)));
        }

        public double TimeInSeconds { get; }

        public TimeSpan Time => TimeSpan.FromSeconds(TimeInSeconds);

        public double HeartRateValue { get; }

        public double VO2Value { get; }

        public double VCO2Value { get; }

        public double IntensityValue { get; }

        public double CalorieValue { get; }

        public bool IsHeartRateZero
            => MathUtil.IsDoubleZero(HeartRateValue);

        public bool IsVO2Zero
            => MathUtil.IsDoubleZero(VO2Value);

        #region IEquatable implementation

        public bool Equals(Threshold other)
        {
            return MathUtil.DoubleEquals(TimeInSeconds, other.TimeInSeconds) &&
                MathUtil.DoubleEquals(HeartRateValue, other.HeartRateValue) &&
                MathUtil.DoubleEquals(VO2Value, other.VO2Value) &&
                MathUtil.DoubleEquals(VCO2Value, other.VCO2Value) &&
                MathUtil.DoubleEquals(IntensityValue, other.IntensityValue) &&
                MathUtil.DoubleEquals(CalorieValue, other.CalorieValue);
        }

        public override bool Equals(object obj)
            => obj is Threshold && Equals((Threshold)obj);

        /// <summary>
        /// Only time and heart rate feed the hash, so thresholds that differ in the other values
        /// share a hash code.
        /// </summary>
        public override int GetHashCode()
            => HashCode.Combine(TimeInSeconds, HeartRateValue);

        #endregion

        #region Equality operators

        public static bool operator ==(Threshold lhs, Threshold rhs) => lhs.Equals(rhs);

        public static bool operator !=(Threshold lhs, Threshold rhs) => !(lhs.Equals(rhs));

        #endregion
    }
}
