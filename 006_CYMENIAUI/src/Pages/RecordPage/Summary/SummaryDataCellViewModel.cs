using OxyPlot;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    /// <summary>
    /// ViewModel for the summary cell.
    /// </summary>
    public class SummaryDataCellViewModel : ViewModel<PlotModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryDataCellViewModel"/> class.
        /// </summary>
        /// <param name="plotModel">The chart.</param>
        public SummaryDataCellViewModel(PlotModel plotModel) : base(plotModel)
        {

        }
    }
}
