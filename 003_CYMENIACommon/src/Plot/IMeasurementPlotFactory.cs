/*
 * Builds plots from measurement data. PDF export plots, either one summary plot or a list, come
 * from averaged and raw data sets plus statistics. Further methods build summary plots from step
 * test or Rmr metrics, performance plots from performance data, and a fuel sources plot from two
 * percentages.
 */
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.RmrSummary;
using CYMENIA.Common.Analysis.Studies.StepTestSummary;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.PDF;

namespace CYMENIA.Common.Plot {
    public interface IMeasurementPlotFactory {
        IMeasurementPlot CreateExportPdfSummaryPlot(
            MeasurementDataSet avgData,
            MeasurementDataSet rawData,
            MeasurementStatisticSet metricsData,
            ProtocolIntensityType? intensityType = null);

        /// <summary>
        /// Unlike the single summary plot, the list variant also accepts annotations; both optional
        /// parameters default to null.
        /// </summary>
        List<IMeasurementPlot> CreateExportPdfPlots(
            MeasurementDataSet avgData,
            MeasurementDataSet rawData,
            MeasurementStatisticSet metricsData,
            ProtocolIntensityType? intensityType = null,
            IEnumerable<IPlotAnnotation> annotations = null);

        List<IPlot> CreateSummaryPlots(StepTestSummaryMetrics metricsData);
        List<IPlot> CreateSummaryPlots(RmrSummaryMetrics metricsData);
        List<IMeasurementPlot> CreatePerformancePlots(IEnumerable<PerformancePlotData> data);
        IPdfPlot CreateFuelSourcesPlot(double choPercent, double fatPercent);
    }
}
