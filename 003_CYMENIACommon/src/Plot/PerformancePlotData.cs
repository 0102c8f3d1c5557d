/*
 * Holds the step-test metrics together with maximal-metric and training-zone selectors as one
 * settable bundle for a performance plot; nothing here fills or checks them.
 */
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;

namespace CYMENIA.Common.Plot
{
    public class PerformancePlotData
    {
        public StepTestMetrics Metrics { get; set; }
        public MaximalMetricsDataSelector MaximalMetrics { get; set; }
        public TrainingZoneDataSelector ThresholdMetrics { get; set; }
    }
}
