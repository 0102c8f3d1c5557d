/*
 * Wraps an OxyPlot plot model as page view-model data and adds no behavior of its own.
 */
using System.Reactive.Linq;
using OxyPlot;
using CYMENIA.BaseTypes;
using CYMENIA.Common;
using CYMENIA.Data.Sessions;
using CYMENIA.UI.ViewModels;

namespace CYMENIA {
    public class ReviewPlotGraphPageModel : PageViewModel<PlotModel> {

        public ReviewPlotGraphPageModel(PlotModel plot) : base (plot) {
        }

    }
}
