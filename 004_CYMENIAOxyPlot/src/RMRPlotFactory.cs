/*
 * Builds a DefaultPlotFactory that is given an RMRTestMeasurementPlotScale when constructed.
 */
using CYMENIA.Common.Plot.Scale;

namespace CYMENIA.OxyPlot
{
    public class RMRPlotFactory : DefaultPlotFactory
    {
        public RMRPlotFactory() : base(new RMRTestMeasurementPlotScale())
        { }
    }
}
