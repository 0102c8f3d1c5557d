/*
 * Settings page that creates its own MeasurementColorsPageViewModel to serve as the binding source
 * for its compiled XAML.
 */
using CYMENIA.UI.ViewModels.SettingsPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.SettingsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementColorsPage : ContentPage
    {
        public MeasurementColorsPage()
        {
            // Set before InitializeComponent so the elements built from XAML inherit this context
            // as they are created.
            BindingContext = new MeasurementColorsPageViewModel();

            InitializeComponent();
        }
    }
}
