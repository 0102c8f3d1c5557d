/*
 * Pairs a view model that wraps an OxyPlot PlotModel with a view cell whose layout is loaded from
 * XAML. Neither adds behaviour beyond its base class.
 */
using OxyPlot;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    public class SummaryDataCellViewModel : ViewModel<PlotModel>
    {
        public SummaryDataCellViewModel(PlotModel plotModel)
        : base(plotModel)
        {
        }
    }

    [XamlFilePath("UI/Pages/RecordPage/Summary/SummaryDataViewCell.xaml")]
    public partial class SummaryDataViewCell : ViewCell
    {
        public SummaryDataViewCell()
        {
            InitializeComponent();
        }
    }
}
