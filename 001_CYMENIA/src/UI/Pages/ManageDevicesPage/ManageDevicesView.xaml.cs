/*
 * Xamarin.Forms content view whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ManageDevicesPage {
    [XamlCompilationAttribute (XamlCompilationOptions.Compile)]
    public partial class ManageDevicesView : global::Xamarin.Forms.ContentView {
        public ManageDevicesView() {
            // Loads the XAML-declared elements; without this call the view has no content.
            this.InitializeComponent();
        }
    }
}
