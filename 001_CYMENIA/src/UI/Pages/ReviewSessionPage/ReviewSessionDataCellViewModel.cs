/*
 * Holds a session's plot model for one review data cell and offers a command that opens the plot
 * on its own page. When the command runs, it builds a ReviewPlotGraphPageModel from PlotModelCopy
 * on the held model and pushes a ReviewPlotGraphPage, which also receives the stored session.
 */
using OxyPlot;
using CYMENIA.Data;
using CYMENIA.OxyPlot;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewPlotGraph;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionDataCellViewModel : CYMENIA.UI.ViewModels.ViewModel<global::OxyPlot.PlotModel>
    {
        private Session _session;

        public ReviewSessionDataCellViewModel(Session session, global::OxyPlot.PlotModel plotModel) : base(plotModel)
        {
            _session = session;

            ReviewPlotGraphCommand = new BaseCommand(OnReviewPlotGraph);
        }

        public IBaseCommand ReviewPlotGraphCommand { get; }

        private void OnReviewPlotGraph()
        {
            // The review page gets the result of PlotModelCopy rather than Model itself.
            var page = new ReviewPlotGraphPageModel(Model.PlotModelCopy());
            var reviewPlotPage = new ReviewPlotGraphPage(_session, page);
            // The page is pushed on the navigation returned by ViewModel.GetNavigation; the
            // returned task is not awaited, so the command returns before the push completes.
            ViewModel.GetNavigation().PushAsync(reviewPlotPage);
        }
    }
}
