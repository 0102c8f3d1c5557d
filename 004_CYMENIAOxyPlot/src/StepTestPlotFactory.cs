/*
 * Specializes DefaultPlotFactory with a fresh StepTestMeasurementPlotScale passed to the base
 * constructor.
 */
using CYMENIA.Common.Plot.Scale;

namespace CYMENIA.OxyPlot
{
    public class StepTestPlotFactory : DefaultPlotFactory
    {
        public StepTestPlotFactory() : base(new StepTestMeasurementPlotScale())
        { }

    }
}
