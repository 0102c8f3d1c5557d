/*
 * Compares floating-point values within fixed absolute tolerances instead of exactly, and offers
 * clamping and rounding helpers.
 */
using System;

namespace CYMENIA.Common.Util
{
    /// <summary>
    /// Tolerant comparisons and small numeric helpers.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// The tolerance is absolute, not relative: two values 5e-10 apart compare equal whatever
        /// their size.
        /// </summary>
        public const double DoubleEpsilon = 1e-9;
        public const float FloatEpsilon = 1e-6f;

        /// <summary>
        /// NaN equals NaN, so two unset values compare equal.
        /// </summary>
        public static bool DoubleEquals(this double a, double b) =>
            (double.IsNaN(a) && double.IsNaN(b)) || a.Equals(b) || Math.Abs(a - b) < DoubleEpsilon;

        public static bool FloatEquals(this float a, float b) =>
            (float.IsNaN(a) && float.IsNaN(b)) || a.Equals(b) || Math.Abs(a - b) < FloatEpsilon;

        public static bool IsDoubleZero(double value) => Math.Abs(value) < DoubleEpsilon;

        public static bool IsFloatZero(float value) => Math.Abs(value) < FloatEpsilon;

        public static bool IsZero(this double value) => IsDoubleZero(value);

        /// <summary>
        /// Min is tested first, so if min exceeds max (for example min 10, max 5, value 3), the
        /// result is min (10).
        /// </summary>
        public static T Clamp<T>(T min, T value, T max) where T : IComparable<T> =>
            value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;

        /// <summary>
        /// Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3, where Math.Round's
        /// default would give 2 and -2.
        /// </summary>
        public static double Round(double value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);
    }
}
