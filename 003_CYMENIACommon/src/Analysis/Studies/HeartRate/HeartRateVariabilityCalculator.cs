/*
 * Turns RR interval points into a variability score. Consecutive pairs no more than 10 seconds
 * apart each give a time gap and a value change. Each change is scaled by its gap over the mean
 * gap. The log of the root mean square of these scaled changes is multiplied by a fixed factor,
 * then clamped and rounded to one decimal.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using System.Linq;

namespace CYMENIA.Common.Analysis.Studies.HeartRate
{
	public static class HeartRateVariabilityCalculator
	{
		public static double Calculate(ICollection<MeasurementDataPoint> heartRRIntervalData)
		{
			double hrv = 0.0;

			var rrPoints = heartRRIntervalData;
			List<PointValue> rmssdPoints = new List<PointValue>(rrPoints.Count * 2);

			if (rrPoints.Count < 2)
			{
				return hrv;
			}

			var iterator = heartRRIntervalData.GetEnumerator();
			if (iterator.MoveNext())
			{

				var last = iterator.Current;

				while (iterator.MoveNext())
				{
					var point = iterator.Current;

					var tDistance = (point.Time - last.Time).TotalMilliseconds;
					var valueDelta = point.Value - last.Value;

					// Pairs farther apart are dropped, yet last still moves on, so the next pair
					// is measured from the skipped point.
					if (tDistance <= 10000)
					{
						rmssdPoints.Add(new PointValue(tDistance, valueDelta));
					}

					last = point;
				}
			}

			if (rmssdPoints.Count == 0)
			{
				return hrv;
			}

			// mean time distance between RR interval points
			double mean = rmssdPoints.Average(x => x.X);
			if (MathUtil.IsDoubleZero(mean))
			{
				return hrv;
			}

			// sum of squared, time-normalized RR interval differences
			double sumRrDelta = 0.0;
			foreach (var point in rmssdPoints)
			{
				// Example: points at 0, 800 and 1600 ms with values 800, 820 and 790 give pairs
				// (800, 20) and (800, -30) and a mean gap of 800. The squares are 400 and 900, so
				// the root mean square is 25.5 and the score is 49.8.
				var squaredDelta = Math.Pow((point.X * point.Y) / mean, 2);
				sumRrDelta += squaredDelta;

			}

			// the HRV
			hrv = Math.Log(Math.Sqrt(sumRrDelta / rmssdPoints.Count)) * 15.384615384615385;

			// clamp to 0..100 and round
			hrv = MathUtil.Round(MathUtil.Clamp(0, hrv, 100), 1);

			return hrv;
		}
	}
}
