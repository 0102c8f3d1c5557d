/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.SettingsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudSetupView : ContentView
    {
        public CloudSetupView()
        {
            // Builds the XAML-defined child elements; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
