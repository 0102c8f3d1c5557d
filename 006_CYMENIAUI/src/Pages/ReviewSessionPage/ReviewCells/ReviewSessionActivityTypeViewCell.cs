/*
 * A Xamarin.Forms list cell whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSessionActivityTypeViewCell : ViewCell
    {
		public ReviewSessionActivityTypeViewCell ()
        {
            // Builds the XAML-declared views; they are null until this runs.
            InitializeComponent();
        }
	}
}
