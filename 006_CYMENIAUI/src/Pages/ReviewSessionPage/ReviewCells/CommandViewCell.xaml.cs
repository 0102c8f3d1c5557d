/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CommandViewCell : ViewCell
    {
        public CommandViewCell()
        {
            // Builds the XAML-declared views; without this call the cell renders empty.
            InitializeComponent();
        }
    }
}
