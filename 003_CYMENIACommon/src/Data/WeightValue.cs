/*
 * Pairs a weight number with its unit and keeps both exactly as given, with no conversion on
 * construction. Equality needs the same unit, so the same weight stored in kilograms and in pounds
 * is not equal. Conversion happens only when AsKilograms, AsPounds or ConvertUnits is called.
 */
using System;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data
{
    public struct WeightValue
    {
        public WeightValue(double value, WeightUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }
        public WeightUnit Unit { get; }

        #region Equality operators

        public static bool operator ==(WeightValue lhs, WeightValue rhs) => lhs.Equals(rhs);

        public static bool operator !=(WeightValue lhs, WeightValue rhs) => !(lhs.Equals(rhs));

        #endregion

        #region IEquatable implementation

        public bool Equals(WeightValue other)
            => MathUtil.DoubleEquals(Value, other.Value) && Unit == other.Unit;

        public override bool Equals(object obj)
            => obj is WeightValue && Equals((WeightValue)obj);

        public override int GetHashCode()
            => HashCode.Combine(Value, Unit);

        #endregion IEquatable impl

        /// <summary>
        /// Shows one decimal, so 72.46 kg shows as "72.5", but the raw Value is passed to
        /// ToShortString.
        /// </summary>
        public override string ToString() => $"{Math.Round(Value, 1)} {Unit.ToShortString(Value)}";

        /// <summary>
        /// Any unit other than Pound returns Value unchanged.
        /// </summary>
        public double AsKilograms => Unit == WeightUnit.Pound ? MeasurementUnitConverter.Pound.ToKilograms(Value) : Value;
        public double AsPounds => Unit == WeightUnit.Kilogram ? MeasurementUnitConverter.Kilogram.ToPounds(Value) : Value;

        /// <summary>
        /// Any target other than Kilogram yields a pound value.
        /// </summary>
        public WeightValue ConvertUnits(WeightUnit targetUnit) => targetUnit == WeightUnit.Kilogram ?
            new WeightValue(AsKilograms, WeightUnit.Kilogram) :
            new WeightValue(AsPounds, WeightUnit.Pound);
    }
}
