/*
 * A Xamarin.Forms list cell whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValuePickerViewCell : ViewCell
    {
        public ValuePickerViewCell()
        {
            // Builds the child views declared in the XAML.
            InitializeComponent();
        }
    }
}
