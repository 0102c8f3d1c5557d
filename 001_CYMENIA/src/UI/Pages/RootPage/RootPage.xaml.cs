/*
 * Root tab bar page that switches tabs by index and filters rapid tab changes on iOS. The
 * constructor publishes this page's Navigation through UIHelper.Navigation. Each Show*TabAsync
 * method sets CurrentPage on the main thread: the sessions tab then refreshes its feed view model,
 * and the settings tab can also start a firmware update. OnCurrentPageChanged reverts an iOS tab
 * change that comes less than 0.35 s after the previous one.
 */
using System;
using System.Threading.Tasks;

using CYMENIA.Threading;
using CYMENIA.UI.Pages.TabBarPage;
using CYMENIA.UI.Pages.FeedPage;
using CYMENIA.UI.Pages.SettingsPage;
using CYMENIA.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RootPage
{
    public partial class RootPage : TabBarPage.TabBarPage
    {
        private Page _lastCurrentPage;
        private DateTime _lastPageChangeTime = DateTime.MinValue;
        /// <summary>
        /// Debounce window for iOS tab changes: a change at 0.0 s followed by one at 0.2 s gives
        /// 0.2 &lt; 0.35, so CurrentPage goes back to _lastCurrentPage.
        /// </summary>
        private static readonly TimeSpan tabSwitchMinimumTime = TimeSpan.FromSeconds(0.35);
        public RootPage()
        {
            InitializeComponent();
            // Other code can reach this page's navigation stack through the static
            // UIHelper.Navigation.
            UIHelper.Navigation = Navigation;
        }

        public async Task ShowSessionsTabAsync()
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                // Relies on the order of Children: index 1 is the sessions tab, 2 is athletes and
                // 3 is settings.
                CurrentPage = Children[1];

                // Refresh runs only if the tab is a NavigationPage whose current page has a
                // FeedPageViewModel binding context; otherwise nothing happens.
                var vm = (CurrentPage as NavigationPage)?.CurrentPage.BindingContext as FeedPageViewModel;
                vm?.Refresh();

                // An already completed task, so the async lambda has something to await.
                await Task.FromResult(true);
            });
        }

        public async Task ShowAthletesTabAsync()
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                CurrentPage = Children[2];
                await Task.FromResult(true);
            });
        }

        public async Task ShowSettingsTabAsync(bool firmwareUpdate)
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                CurrentPage = Children[3];

                if(firmwareUpdate)
                {
                    // Show the update firmware page after the settings tab has switched
                    var vm = (CurrentPage as NavigationPage)?.CurrentPage.BindingContext;
                    if (vm is SettingsPageModel model)
                    {
                        // The task is passed to ThreadHelper.Forget instead of being awaited, so
                        // ShowSettingsTabAsync does not wait for the firmware page to open.
                        ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () => 
                        {
                            await model.BeginUpdateFirmwareAsync();
                        }));
                    }
                }

                await Task.FromResult(true);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnCurrentPageChanged()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // The revert happens only once a page has been recorded, so the first change
                    // is never undone.
                    if((DateTime.Now - _lastPageChangeTime) < tabSwitchMinimumTime && _lastCurrentPage != null)
                    {
                        // Swapping back to the previous page
                        CurrentPage = _lastCurrentPage;
                    }
                    else
                    {
                        // Swapping to a new page
                        _lastCurrentPage = CurrentPage;
                        base.OnCurrentPageChanged();
                    }
                    // The timestamp is updated in both branches, so each change is measured
                    // against the previous one, even if that change was reverted.
                    _lastPageChangeTime = DateTime.Now;
                    break;
                // Android calls the base handler with no debounce; any other platform matches
                // neither case, and the base handler is not called.
                case Device.Android:
                    base.OnCurrentPageChanged();
                    break;
            }
        }
    }
}
