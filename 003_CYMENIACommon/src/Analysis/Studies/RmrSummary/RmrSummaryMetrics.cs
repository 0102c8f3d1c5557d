using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.RmrSummary
{
    /// <summary>
    /// Resting energy expenditure and resting heart rate per resting-test session, each stamped with
    /// the session start time, oldest first.
    /// </summary>
    public class RmrSummaryMetrics : IAnalysisItem
    {
        public RmrSummaryMetrics()
        {
            Ree = new List<DateTimeValue>();
            RestingHr = new List<DateTimeValue>();
            Metrics = new List<RmrMetrics>();
        }

        public string Name
        {
            get { return "RmrSummaryMetrics"; }
        }

        /// <summary>
        /// kcal/day.
        /// </summary>
        public List<DateTimeValue> Ree { get; }

        /// <summary>
        /// RestingHr can hold fewer entries than Ree, because sessions without heart rate are skipped.
        /// </summary>
        public List<DateTimeValue> RestingHr { get; }

        public List<RmrMetrics> Metrics { get; }
    }
}
