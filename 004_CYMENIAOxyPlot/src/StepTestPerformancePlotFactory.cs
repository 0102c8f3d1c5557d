/*
 * Specializes DefaultPlotFactory by passing a new StepTestPerformanceMeasurementPlotScale to its
 * base constructor on each construction.
 */
using CYMENIA.Common.Plot.Scale;

namespace CYMENIA.OxyPlot
{
    public class StepTestPerformancePlotFactory : DefaultPlotFactory
    {
        public StepTestPerformancePlotFactory() : base(new StepTestPerformanceMeasurementPlotScale())
        { }
    }
}
