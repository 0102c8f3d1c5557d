/*
 * Shows the debug settings page with the "Debug Settings" title and a "Back" label on the back
 * button.
 */
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.SettingsPage
{
    [XamlFilePath("UI/Pages/SettingsPage/DebugPage.xaml")]
    public partial class DebugPage : BasePage
    {
        public DebugPage() : base("Debug Settings")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }
    }
}
