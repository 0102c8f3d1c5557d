/*
 * Code-behind for the organization list page; each time the page appears, it asks its bound page
 * model to refresh.
 */
using CYMENIA.Data;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public partial class OrganizationProfileListPage : BasePage
    {
        public OrganizationProfileListPage()
            : base("Organization Profiles")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only a bound OrganizationProfileListPageModel is refreshed; any other or null
            // BindingContext is left alone.
            if (BindingContext is OrganizationProfileListPageModel model)
            {
                model.Refresh(isAppearing: true);
            }
        }
    }
}
