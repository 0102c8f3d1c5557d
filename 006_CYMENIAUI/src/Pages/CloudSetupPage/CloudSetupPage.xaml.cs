/*
 * Shows the cloud settings page and, when created with the flag set, runs the settings view
 * model's login command on its first appearance if the user is not yet logged in.
 */
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.CloudSetupPage
{
	public partial class CloudSetupPage : BasePage
	{
        public CloudSetupPage(bool startLoginImediate = false) : base("Cloud Settings")
        {
            StartLoginImmediate = startLoginImediate;
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        public bool StartLoginImmediate { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (StartLoginImmediate)
            {
                var vm = setupView.BindingContext as CloudSettingsViewModel;
                if( vm != null )
                {
                    // Cleared before the login check so later appearances never repeat the
                    // attempt; if the binding context is not a CloudSettingsViewModel, the flag
                    // stays set and is tried again next time.
                    StartLoginImmediate = false;
                    if( !vm.IsLoggedIn )
                    {
                        vm.LoginCommand.Execute(null);
                    }
                }
            }
        }

	}
}
