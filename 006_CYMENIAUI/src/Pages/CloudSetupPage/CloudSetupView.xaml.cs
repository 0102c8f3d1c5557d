/*
 * Backs a XAML-defined content view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.CloudSetupPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudSetupView : ContentView
    {
        public CloudSetupView()
        {
            // Loads the XAML-declared controls; without it the view stays empty.
            this.InitializeComponent();
        }
    }
}
