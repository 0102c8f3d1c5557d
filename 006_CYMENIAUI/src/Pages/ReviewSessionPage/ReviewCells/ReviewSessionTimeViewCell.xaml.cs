/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSessionTimeViewCell : ViewCell
    {
        public ReviewSessionTimeViewCell()
        {
            // Loads the XAML-declared views into this cell; skipping it leaves the cell without
            // content.
            InitializeComponent();
        }
    }
}
