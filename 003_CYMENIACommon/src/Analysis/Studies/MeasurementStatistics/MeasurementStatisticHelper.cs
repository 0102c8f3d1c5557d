/*
 * Computes min, max and average for a measurement series in one pass. It skips points that are not
 * real and, for types that do not accept zero, zero values. A series with nothing left gives all
 * zeros.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Util;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.Common.Analysis.Studies.MeasurementStatistics
{
	public static class MeasurementStatisticHelper
	{
		public static MeasurementStatistic Calculate(IMeasurementData data)
		{
			if (data == null)
			{
				return null;
			}

			// if no measurements --> no statistics
			if (data.Count == 0)
			{
				return new MeasurementStatistic(data.MeasurementIdentifier, data.MeasurementUnit, 0d, 0d, 0d);
			}

			double max = double.MinValue;
			double min = double.MaxValue;
			double sum = 0d;
			int count = 0;
			var isZeroAccepted = data.MeasurementType.CanAcceptZeroValues();
			Calculate(data, isZeroAccepted, out min, out max, out sum, out count);

			// The overload's fourth out value is the average, so sum holds the mean, not a total;
			// the count is discarded.
			return new MeasurementStatistic(data.MeasurementIdentifier, data.MeasurementUnit, min: min, max: max, avg: sum);
		}

		public static void Calculate(IEnumerable<MeasurementDataPoint> points, bool canAcceptZeros, out double min, out double max, out double avg, out int count)
		{
			// Min Max...
			max = double.MinValue;
			min = double.MaxValue;
			avg = 0d;
			count = 0;

			foreach (var point in points)
			{
				if (!point.IsReal)
				{
					continue;
				}

				// Example: values 0, 4 and 8 plus a non-real 100, with zeros not accepted, give
				// min 4, max 8, average 6 and count 2.
				if (Math.Abs(point.Value) < double.Epsilon && !canAcceptZeros)
				{
					continue;
				}

				if (point.Value > max)
				{
					max = point.Value;
				}

				if (point.Value < min)
				{
					min = point.Value;
				}

				avg += point.Value;
				count++;
			}

			// Without this branch, a fully skipped series would report double.MaxValue as min and
			// double.MinValue as max.
			if (count > 0)
			{
				avg /= count;
			}
			else
			{
				min = max = avg = 0d;
			}
		}
	}
}
