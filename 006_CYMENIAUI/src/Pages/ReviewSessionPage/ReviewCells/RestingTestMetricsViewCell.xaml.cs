/*
 * A list cell whose layout and bindings come entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestingTestMetricsViewCell : ViewCell
    {
        public RestingTestMetricsViewCell()
        {
            // Loads the XAML-declared views into this cell; without this call the cell has no
            // content.
            InitializeComponent();
        }
    }
}
