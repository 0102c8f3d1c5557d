/*
 * Code-behind for the organization list page: it sets the back button title, loads the XAML and,
 * each time the page appears, asks its page model to refresh the list.
 */
using FFImageLoading.Forms;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public partial class OrganizationProfileListPage : BasePage
    {
        public OrganizationProfileListPage() : base("Organization Profile List")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is OrganizationProfileListPageModel pageModel)
            {
                // Passing false reuses the cached organizations unless the model decides that a
                // sync is needed.
                pageModel.Refresh(false);
            }
        }
    }
}
