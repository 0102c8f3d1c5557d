/*
 * Holds a session together with its step test metrics and the training zone selector that carries
 * its thresholds; all three properties are freely settable.
 */
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.TrainingZones;

namespace CYMENIA.Common.Reporting.Reports.StepTestReport
{
    public class StepTestSessionData
    {
        public IMeasurementSession Session { get; set; }

        public StepTestMetrics Metrics { get; set; }

        public TrainingZoneDataSelector ThresholdMetrics { get; set; }
    }
}
