/*
 * A Xamarin.Forms ViewCell whose content comes entirely from its paired XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSessionSummaryExcludedViewCell : ViewCell
    {
        public ReviewSessionSummaryExcludedViewCell()
        {
            // Builds the views declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
