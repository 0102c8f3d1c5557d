using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.RmrSummary
{
    public static class RmrSummaryStudy
    {
        /// <summary>
        /// Always adds one RmrSummaryMetrics, empty when no session qualifies.
        /// </summary>
        public static void Create(AnalysisPackage package, IEnumerable<IMeasurementSession> sessions, MeasurementUnitConvertTable convertTable)
        {
            var rmrMetrics = new List<RmrMetrics>();
            foreach (var session in sessions)
            {
                // skip nulls and sessions that are not resting tests; sessions without a start
                // time are dropped, because every summary entry is stamped with it.
                if (session != null && session.CheckProtcolPlanType(ProtocolPlanType.RestingTest) && session.StartTime.HasValue)
                {
                    // The table changes only speed-like units, so the gases stay in mL/min as the
                    // Weir equation needs.
                    var rawData = RawMeasurementDataStudy.Create(session, package.Factory, convertTable);
                    var protocolData = ProtocolActualDataStudy.Create(session, package.Factory, convertTable);
                    rmrMetrics.Add(RmrStudy.Create(session, rawData, protocolData));
                }
            }

            // Oldest first, so the last entry is the most recent test.
            var summary = new RmrSummaryMetrics();
            foreach (var metric in rmrMetrics.OrderBy(x => x.Session.StartTime.Value))
            {
                // Sessions without a measured REE are left out entirely, including from Metrics.
                if (metric.Ree > 0)
                {
                    var time = metric.Session.StartTime.Value;
                    summary.Ree.Add(new DateTimeValue(time, metric.Ree));
                    if (metric.HasHrData && metric.RestingHr > 0)
                    {
                        summary.RestingHr.Add(new DateTimeValue(time, metric.RestingHr));
                    }
                    summary.Metrics.Add(metric);
                }
            }

            package.Add(summary);
        }
    }
}
