/*
 * Code-behind for a Xamarin.Forms list cell whose layout and bindings come entirely from compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewDevices
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevceInfoViewCell : ViewCell
    {
        public DevceInfoViewCell()
        {
            InitializeComponent();
        }
    }
}
