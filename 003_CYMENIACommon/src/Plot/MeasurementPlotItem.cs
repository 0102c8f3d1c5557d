/*
 * Wraps one measurement statistic for plotting; Identifier and Units are read from that statistic
 * on every access rather than stored, so they always match it.
 */
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot
{
    public class MeasurementPlotItem
    {
        public MeasurementPlotItem(MeasurementStatistic statistics)
        {
            Statistics = statistics;
        }

        public MeasurementIdentifier Identifier => Statistics.MeasurementIdentifier;
        public MeasurementUnit Units => Statistics.MeasurementUnit;
        public MeasurementStatistic Statistics { get; }
    }
}
