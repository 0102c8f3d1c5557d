/*
 * Builds a summary across step-test sessions. Each usable session goes through the raw-data,
 * protocol, ventilatory-threshold and step-test studies in turn, and each later study consumes the
 * earlier results. The maximal values selected for each session then become dated points, and the
 * finished summary is added to the package.
 */
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.StepTestSummary
{
    public static class StepTestSummaryStudy
    {
        public static void Create(AnalysisPackage package, IEnumerable<IMeasurementSession> sessions, MeasurementUnitConvertTable convertTable)
        {
            var stepTestMetrics = new List<StepTestMetrics>();
            foreach (var session in sessions)
            {
                // skip nulls and sessions that are not step tests
                if (session != null && session.CheckProtcolPlanType(ProtocolPlanType.StepTest))
                {
                    // A session without a start time is skipped, because the summary points below
                    // are dated with StartTime.Value.
                    if (session.StartTime.HasValue)
                    {
                        var rawData = RawMeasurementDataStudy.Create(session, package.Factory, convertTable);
                        var protocolData = ProtocolActualDataStudy.Create(session, package.Factory, convertTable);
                        var thresholdMetrics =
                            VentilatoryThresholdStudy.Create(session, package.Factory, rawData, protocolData);
                        // The step-test study takes the raw data, protocol data and threshold
                        // metrics built just above, so these four calls must stay in this order.
                        var metrics = StepTestStudy.Create(session, package.Factory, rawData, protocolData, thresholdMetrics);
                        stepTestMetrics.Add(metrics);
                    }
                }
            }

            var summary = new StepTestSummaryMetrics();
            foreach (var metric in stepTestMetrics)
            {
                var maximalMetricsData = new MaximalMetricsDataSelector(metric.Session, metric);
                var maxMetrics = maximalMetricsData.Values;

                // A session whose selected VO2 max is zero is left out of all three lists. Heart
                // rate is added only when it is also non-zero, so HRMax can hold fewer points than
                // VO2Max.
                if (!MathUtil.IsZero(maxMetrics.Vo2.Value))
                {
                    summary.VO2Max.Add(new DateTimeValue(metric.Session.StartTime.Value, maxMetrics.Vo2.Value));
                    if (!MathUtil.IsZero(maxMetrics.Hr.Value))
                    {
                        summary.HRMax.Add(new DateTimeValue(metric.Session.StartTime.Value, maxMetrics.Hr.Value));
                    }
                    summary.Metrics.Add(metric);
                }
            }

            package.Add(summary);
        }
    }
}
