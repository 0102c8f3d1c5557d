/*
 * Sets up the account deletion screen: passes its title to BasePage, names the back button that
 * returns to this page, then builds the XAML layout.
 */
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.CloudSetupPage
{
    public partial class DeleteCloudAccountPage :  BasePage
    {
        #region public

        public DeleteCloudAccountPage() : base("Delete Account")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }
        #endregion
    }
}
