/*
 * Debug settings page that gives itself a new view model as binding context, then builds its
 * compiled XAML layout.
 */
using CYMENIA.UI.Pages.SettingsPage.Debug;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.SettingsPage.Debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementColorsPage : ContentPage
    {
        public MeasurementColorsPage()
        {
            // Set before the layout loads, so the XAML bindings resolve against this view model as
            // they are created.
            BindingContext = new MeasurementColorsPageViewModel();
            InitializeComponent();
        }
    }
}
