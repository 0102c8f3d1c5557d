/*
 * Holds the PlotModel exposed to plot consumers.
 */
namespace CYMENIA.OxyPlot
{
    public interface IOxyPlot
    {
        global::OxyPlot.PlotModel Plot { get; }
    }
}
