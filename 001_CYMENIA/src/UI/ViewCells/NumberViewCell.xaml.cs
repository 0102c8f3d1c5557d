/*
 * Code-behind for a Xamarin.Forms list cell whose layout is compiled from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberViewCell : ViewCell
    {
        public NumberViewCell()
        {
            InitializeComponent();
        }
    }
}
