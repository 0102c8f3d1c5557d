using System.Collections.Generic;
using CYMENIA.PDF;

namespace CYMENIA.Common.Plot {
    /// <summary>
    /// Plot model for time-series measurement plots
    /// </summary>
    public interface IMeasurementPlot : IPdfPlot, IPlot {
        /// <summary>
        /// This identifies which plot group is being shown.
        /// </summary>
        MeasurementPlotIdentifier Identifier { get; }
        IEnumerable<MeasurementPlotItem> PlotItems { get; }
        IMeasurementPlotAxis GetTimeXAxis();
    }
}
