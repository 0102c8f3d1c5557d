/*
 * Analysis item that gathers, across step-test sessions, peak VO2 and peak heart rate as dated
 * points, together with the per-session metrics they came from.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data;
using Stm = CYMENIA.Common.Analysis.Studies.StepTest;
using MaxMetrics = CYMENIA.Common.Data.MaximalMetrics;

namespace CYMENIA.Common.Analysis.Studies.StepTestSummary
{
    public class StepTestSummaryMetrics : IAnalysisItem
    {
        /// <summary>
        /// The lists are created here and exposed without setters, so callers fill them rather than
        /// replacing them.
        /// </summary>
        public StepTestSummaryMetrics()
        {
            VO2Max = new List<DateTimeValue>();
            HRMax = new List<DateTimeValue>();
            Metrics = new List<Stm.StepTestMetrics>();
        }

        public string Name
        {
            get { return "StepTestSummaryMetrics"; }
        }
        public List<DateTimeValue> VO2Max { get; }
        public List<DateTimeValue> HRMax { get; }
        public List<Stm.StepTestMetrics> Metrics { get; }

    }
}
