/*
 * Page model that passes a given OxyPlot PlotModel to its PageViewModel base.
 */
using CYMENIA.UI.ViewModels;
using OxyPlot;

namespace CYMENIA
{
    public class ReviewPlotGraphPageModel : PageViewModel<PlotModel>
    {
        public ReviewPlotGraphPageModel(PlotModel plot) : base(plot)
        {
        }
    }
}
