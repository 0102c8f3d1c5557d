/*
 * Code-behind for a carousel layout view whose content is declared in paired XAML.
 */
using CYMENIA.UI.Controls.Carousel;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    public partial class SummaryCarouselView : CarouselLayoutView
    {
        public SummaryCarouselView()
        {
            // Builds the XAML-declared children; they are unavailable before this call.
            InitializeComponent();
        }
    }
}
