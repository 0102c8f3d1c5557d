/*
 * Holds an immutable min, max and average for one measurement identifier and unit, compared by
 * value with MathUtil's tolerance on the numbers.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.MeasurementStatistics
{
	public class MeasurementStatistic : IEquatable<MeasurementStatistic>
	{
		public MeasurementIdentifier MeasurementIdentifier { get; }

		public MeasurementUnit MeasurementUnit { get; }

		public double Min { get; }

		public double Max { get; }

		public double Avg { get; }

		public MeasurementStatistic(MeasurementIdentifier id, MeasurementUnit unit, double min, double max, double avg)
		{
			MeasurementIdentifier = id;
			MeasurementUnit = unit;
			Min = min;
			Max = max;
			Avg = avg;
		}

		public MeasurementStatistic Copy()
		{
			return new MeasurementStatistic(MeasurementIdentifier, MeasurementUnit, Min, Max, Avg);
		}

		public bool IsZero()
		{
			// Math.Abs(x) < double.Epsilon holds only for zero, so this is true only when all
			// three values are exactly zero.
			return Math.Abs(Min) < double.Epsilon && Math.Abs(Max) < double.Epsilon && Math.Abs(Avg) < double.Epsilon;
		}

		/// <summary>
		/// The doubles are compared through MathUtil.DoubleEquals, while the identifier and unit
		/// must match by object.Equals; other must not be null.
		/// </summary>
		public bool Equals(MeasurementStatistic other)
		{
			return MathUtil.DoubleEquals(Min, other.Min) && MathUtil.DoubleEquals(Max, other.Max) && MathUtil.DoubleEquals(Avg, other.Avg)
				&& object.Equals(MeasurementIdentifier, other.MeasurementIdentifier) && object.Equals(MeasurementUnit, other.MeasurementUnit);
		}

		public override bool Equals(object obj)
		{
			return obj is MeasurementStatistic statistic && Equals(statistic);
		}

		public override int GetHashCode()
		{
			// The unit is left out of the hash, so statistics that differ only by unit share a
			// hash.
			return HashCode.Combine(MeasurementIdentifier, Min, Max, Avg);
		}
	}
}
