/*
 * Xamarin.Forms page titled "Copy to Cloud" for choosing the organization that local data is
 * copied to. The first time it appears, it loads organizations from the view model on the main
 * thread and fills the picker. It then preselects the organization matching the organization
 * manager's current one, falling back to the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.UI.Controls;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.MigrateDataPage
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LocalDataMigrationPage : BasePage, IRestrictsPageNavigation
    {
        public LocalDataMigrationPage (
            LocalDataMigrationPageViewModel viewModel)
            : base ("Copy to Cloud")
        {
            InitializeComponent ();

            BindingContext = viewModel;
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();

            // The null ItemsSource check limits loading to the first appearance, so returning to
            // the page keeps the existing list and selection.
            if (this.BindingContext is LocalDataMigrationPageViewModel model &&
                this.OrganizationPicker.ItemsSource == null)
            {
                // The task is not awaited, so OnAppearing returns before organizations arrive.
                ThreadHelper.Forget (
                    ThreadHelper.RunOnMainThreadAsync (async () =>
                    {
                        var orgManager = DefaultServiceLocator.Get<OrganizationManager> ();
                        var currentOrg = orgManager.Current;

                        var organizations = await model.LoadOrganizationsAsync ();

                        this.OrganizationPicker.ItemsSource = (System.Collections.IList) organizations;

                        // With no match the first item is used; an empty list leaves the selection
                        // null.
                        model.SelectedOrganization = organizations.FirstOrDefault (x => x.Organization.IdentificationEquals (currentOrg)) ??
                            organizations.FirstOrDefault ();
                    }, false));
            }
        }

        /// <summary>
        /// Nothing is released here, so the picker keeps its items for later appearances.
        /// </summary>
        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();
        }
    }
}
