/*
 * Runs a JsonDataMigration job on a background thread each time the page appears, then replaces
 * the application's main page. A configuration asking for startup pages gets a start page inside a
 * navigation page; otherwise, including a null configuration, the root page is used. The _busy
 * flag makes a call return early while a run is still marked as in progress.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.Pages.StartPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.MigrateDataPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MigrateDataPage : BasePage
    {
        private bool _busy;

        public MigrateDataPage() : base("Updating Database")
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ThreadHelper.RunOnBackgroundThread(Perform);
        }

        private async Task Perform()
        {
            if (_busy)
                return;

            _busy = true;

            try
            {
                await Task.Delay(500);
                JsonDataMigration job = new JsonDataMigration();
                await job.Perform();
            }
            finally
            {
                // Being in finally, the next page is shown even when the migration throws; the
                // exception still leaves Perform afterwards.
                _busy = false;
                ShowNextPage();
            }
        }

        private void ShowNextPage()
        {
            // The main page is replaced on the main thread, since Perform runs on a background
            // thread.
            ThreadHelper.RunOnMainThread(() =>
            {
                var config = ConfigurationManager.Current;
                if (config != null && config.ShowStartupPages)
                {
                    var startPage = new StartPage.StartPage();

                    Application.Current.MainPage = new NavigationPage(startPage);
                    // Binding the navigation page's title to the start page's Title keeps them in
                    // step when the start page changes it.
                    Application.Current.MainPage.SetBinding(Page.TitleProperty,
                            new Binding("Title") { Source = startPage });

                }
                else
                {
                    Application.Current.MainPage = new CYMENIA.UI.Pages.RootPage.RootPage();
                }
            });
        }
    }
}
