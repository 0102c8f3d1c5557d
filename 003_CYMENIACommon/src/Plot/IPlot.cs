using System.Collections.Generic;

namespace CYMENIA.Common.Plot {
    /// <summary>
    /// A plot type that can be used with any printable medium (i.e. displayable,
    /// paper, or assembly into a report)
    /// </summary>
    public interface IPlot {
        string Title { get; set; }
        IEnumerable<IPlotSeries> Series { get; }
    }
}
