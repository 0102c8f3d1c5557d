/*
 * Builds the debug settings page: titles it through the base page, sets its back-button text, then
 * loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.SettingsPage.Debug
{
    public partial class DebugPage : BasePage
    {
        public DebugPage() : base("Debug Settings")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            
            InitializeComponent();
        }
    }
}
