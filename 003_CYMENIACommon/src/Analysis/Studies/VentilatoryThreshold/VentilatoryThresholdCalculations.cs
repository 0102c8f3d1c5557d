/*
 * Finds ventilatory threshold candidates in one series and merges candidates from several series.
 * PolynomialSpline fits a sixth-degree polynomial to the raw points, samples it and its second
 * derivative at every raw x, and passes the derivative to FindPeaks, which reports one peak index
 * in the first half (VT1) and one in the second half (VT2). EvaluateThreshold then takes the
 * per-series thresholds, averages them into a final value and measures their spread as statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Statistics;
using Threshold = CYMENIA.Common.Data.Threshold;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold
{
    public static class VentilatoryThresholdCalculations
    {
        /// <summary>
        /// Degree of the least-squares fit, so seven coefficients are estimated.
        /// </summary>
        private const int DEGREE_OF_POLYNOMIAL = 6;

        /// <summary>
        /// Pairs the averaged threshold with the spread of the values it came from.
        /// </summary>
        public class VentilatoryThresholds
        {
            public VentilatoryThresholds(Threshold final, Threshold statistics)
            {
                FinalValue = final;
                Statistics = statistics;
            }

            public Threshold FinalValue { get; }
            public Threshold Statistics { get; }
        }

        /// <summary>
        /// The raw series, fitted curve and second derivative share the same x values, so the
        /// returned indexes are positions in raw.X as well.
        /// </summary>
        public static VentilatoryDataSeriesSet PolynomialSpline(VentilatoryDataSeries raw, out int? VT1Index, out int? VT2Index)
        {
            var d = new VentilatoryDataSeriesSet()
            {
                raw = raw,
                polynomial = new VentilatoryDataSeries(raw.X.Count),
                derivative = new VentilatoryDataSeries(raw.X.Count)
            };

            // Fit.Polynomial returns coefficients lowest power first, which is the order the
            // Polynomial constructor takes.
            var baseline = Fit.Polynomial(d.raw.X.ToArray(), d.raw.Y.ToArray(), DEGREE_OF_POLYNOMIAL, DirectRegressionMethod.QR);
            var p = new Polynomial(baseline);

            for (int i = 0; i < d.raw.X.Count; i++)
            {
                var calculatedY = p.Evaluate(d.raw.X[i]);
                d.polynomial.AddPoint(d.raw.X[i], calculatedY);
            }

            // Peaks of the second derivative mark where the fitted curve bends upward most
            // sharply.
            var p2nd = p.Differentiate().Differentiate();
            for (int i = 0; i < d.raw.X.Count; i++)
            {
                var calculatedY = p2nd.Evaluate(d.raw.X[i]);
                d.derivative.AddPoint(d.raw.X[i], calculatedY);
            }

            var (vt1Index, vt2Index) = FindPeaks(d.derivative);
            VT1Index = vt1Index;
            VT2Index = vt2Index;

            return d;
        }

        /// <summary>
        /// A point is a peak when it equals the largest Y in a window of up to 50 values starting
        /// 25 before it; for i up to 25 the window is the first 50 values. Example: i = 100
        /// compares against values 75 to 124. Later peaks overwrite earlier ones, so the last peak
        /// in each half wins; with 101 points half is 50, and index 50 counts as VT1.
        /// </summary>
        public static (int? vt1Index, int? vt2Index) FindPeaks(VentilatoryDataSeries dataSeries)
        {
            int? vt1Index = null;
            int? vt2Index = null;

            var count = dataSeries.X.Count;
            var half = count / 2;
            var selectOffset = 50;
            var selectHalf = selectOffset / 2;
            for (int i = 0; i < count; i++)
            {
                var mid = dataSeries.Y[i];
                IEnumerable<double> select = dataSeries.Y;
                if (i > selectHalf)
                {
                    select = select.Skip(i - selectHalf);
                }

                select = select.Take(selectOffset);
                // The first and last points are never peaks, and on a flat top several indexes
                // qualify, leaving the last of them.
                if (select.Count() > 0 && mid == select.Max() && i > 0 && i < count - 1)
                {
                    if (i <= half)
                    {
                        vt1Index = i;
                    }
                    else
                    {
                        vt2Index = i;
                    }
                }
            }

            return (vt1Index, vt2Index);
        }

        public static VentilatoryThresholds EvaluateThreshold(params Threshold?[] values)
        {
            // Null candidates are dropped, and fewer than two remaining gives null, so a threshold
            // needs at least two series to agree.
            var effectiveValues = values.Where(x => x != null).Select(x => x.Value).ToArray();
            if (effectiveValues.Count() < 2)
            {
                return null;
            }

            var final = ComputeThresholdFinalValue(effectiveValues);
            var statistics = ComputeThresholdStatistics(effectiveValues);
            return new VentilatoryThresholds(final, statistics);
        }

        public static Threshold ComputeThresholdStatistics(params Threshold[] values)
        {
            // With two values the spread is their absolute difference: heart rates 150 and 156
            // give 6.
            if (values.Count() == 2)
            {
                var t1 = values[0];
                var t2 = values[1];

                return new Threshold(
                    0d, // Time 
                    Math.Abs(t1.HeartRateValue - t2.HeartRateValue),
                    Math.Abs(t1.VO2Value - t2.VO2Value),
                    Math.Abs(t1.IntensityValue - t2.IntensityValue),
                    Math.Abs(t1.VCO2Value - t2.VCO2Value)
                );
            }

            // With three or more values the spread is MathNet's sample standard deviation: 150,
            // 152 and 154 give sqrt((4 + 0 + 4) / 2) = 2.
            var hrs = values.Select(x => x.HeartRateValue);
            var vo2s = values.Select(x => x.VO2Value);
            var vco2s = values.Select(x => x.VCO2Value);
            var intensity = values.Select(x => x.IntensityValue);
            return new Threshold(
                0d, // Time 
                Statistics.StandardDeviation(hrs),
                Statistics.StandardDeviation(vo2s),
                Statistics.StandardDeviation(intensity),
                Statistics.StandardDeviation(vco2s)
            );
        }

        /// <summary>
        /// Each field, time included, is the plain mean: times 600 and 620 give 610.
        /// </summary>
        public static Threshold ComputeThresholdFinalValue(params Threshold[] values)
        {
            var times = values.Select(x => x.TimeInSeconds);
            var hrs = values.Select(x => x.HeartRateValue);
            var vo2s = values.Select(x => x.VO2Value);
            var vco2s = values.Select(x => x.VCO2Value);
            var intensity = values.Select(x => x.IntensityValue);
            return new Threshold(
                Statistics.Mean(times),
                Statistics.Mean(hrs),
                Statistics.Mean(vo2s),
                Statistics.Mean(intensity),
                Statistics.Mean(vco2s)
            );
        }

    }
}
