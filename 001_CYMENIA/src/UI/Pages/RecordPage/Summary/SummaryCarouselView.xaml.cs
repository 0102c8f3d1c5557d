/*
 * Carousel view for the session summary; constructing it only loads its XAML layout.
 */
using CYMENIA.UI.Controls.Carousel;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    [XamlFilePath("UI/Pages/RecordPage/Summary/SummaryCarouselView.xaml")]
    public partial class SummaryCarouselView : CarouselLayoutView
    {
        public SummaryCarouselView()
        {
            InitializeComponent();
        }
    }
}
