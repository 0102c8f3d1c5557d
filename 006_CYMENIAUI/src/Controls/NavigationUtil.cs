/*
 * Central wrappers for Xamarin.Forms navigation. Each push or pop method runs on the main thread
 * through ThreadHelper and returns false without navigating when IsNavigationRestricted finds a
 * page implementing IRestrictsPageNavigation in front. It turns the animation off on iOS and
 * returns true once the navigation call completes. The tab helpers go through RootPage, while the
 * root-page methods replace Application.Current.MainPage outright, logging the error and showing
 * an alert if that fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// this is used to handle navigation across the App because doing this in Xamarin
    /// is known to be very buggy depending on use-case
    /// </summary>
    public static class NavigationUtil
    {
        public static async Task ShowRecordTab()
        {
            var rootPage = Application.Current.MainPage as RootPage;
            // When the main page is not a RootPage nothing is shown.
            if (rootPage != null)
            {
                await rootPage.ShowRecordTabAsync();
            }
        }

        public static async Task ShowSessionsTab()
        {
            var rootPage = Application.Current.MainPage as RootPage;
            if (rootPage != null)
            {
                await rootPage.ShowSessionsTabAsync();
            }
        }

        public static async Task<bool> PopAsync(INavigation navigation)
        {
            // The restriction check runs inside the main-thread delegate, so it sees the page
            // stack as it is when the pop would happen.
            return await ThreadHelper.RunOnMainThreadAsync<bool>(async () =>
            {
                if (IsNavigationRestricted())
                {
                    return false;
                }

                // Passing false turns the transition animation off on iOS; other platforms use the
                // animated default.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await navigation.PopAsync(false);
                }
                else
                {
                    await navigation.PopAsync();
                }
                
                return true;
            });
        }

        public static async Task<bool> PushAsync(INavigation navigation, Xamarin.Forms.Page page, bool checkDuplicate = false)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                if (IsNavigationRestricted())
                {
                    return false;
                }

                // The duplicate test is by type, not by instance: when the top page is of the new
                // page's type or a type derived from it, nothing is pushed and false is returned.
                if (checkDuplicate)
                {
                    var lastPage = navigation.NavigationStack.LastOrDefault();
                    if (lastPage != null)
                    {
                        if (page.GetType().IsInstanceOfType(lastPage))
                        {
                            return false;
                        }
                    }
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    await navigation.PushAsync(page, false);
                }
                else
                {
                    await navigation.PushAsync(page);
                }
                return true;
            });
        }

        public static async Task<bool> PopToRootAsync(INavigation navigation)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                if (IsNavigationRestricted())
                {
                    return false;
                }

                // With a null navigation the main page is used instead, and it must be a
                // NavigationPage for the cast to yield an object to call.
                if (navigation == null)
                {
                    await (Application.Current.MainPage as NavigationPage).PopToRootAsync();
                }
                else
                {
                    await navigation.PopToRootAsync();
                }
                return true;
            });
        }

        public static async Task<bool> PopModalAsync(INavigation navigation)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                if (IsNavigationRestricted())
                {
                    return false;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    await navigation.PopModalAsync(false);
                }
                else
                {
                    await navigation.PopModalAsync();
                }
                
                return true;
            });
        }

        public static async Task<bool> PushModalAsync(INavigation navigation, Xamarin.Forms.Page page)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                if (IsNavigationRestricted())
                {
                    return false;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    await navigation.PushModalAsync(page, false);
                }
                else
                {
                    await navigation.PushModalAsync(page);
                }

                return true;
            });
        }

        /// <summary>
        /// Navigation is restricted in two cases: the top page of a NavigationPage main page
        /// implements IRestrictsPageNavigation, or the main page itself does. Only the main page's
        /// navigation stack is examined.
        /// </summary>
        public static bool IsNavigationRestricted()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                if (navigationPage.Navigation.NavigationStack.LastOrDefault() is IRestrictsPageNavigation)
                {
                    return true;
                }
            }

            if (Application.Current.MainPage is IRestrictsPageNavigation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares by reference against the main NavigationPage's stack. A null page, or a main
        /// page that is not a NavigationPage, gives false.
        /// </summary>
        public static bool IsPageInNavigationStack(Xamarin.Forms.Page page)
        {
            if (page == null)
            {
                return false;
            }

            var navigationPage = Application.Current.MainPage as NavigationPage;
            return navigationPage?.Navigation.NavigationStack.Contains(page) == true;
        }

        public static void ShowDefaultRootPage()
        {
            // If building the new RootPage throws, the assignment never happens. The error is
            // logged and an alert is started without being awaited.
            ThreadHelper.RunOnMainThread(delegate
            {
                try
                {
                    Application.Current.MainPage = new RootPage();
                }
                catch (Exception e)
                {
                    Log.Error(nameof(ShowDefaultRootPage), e);

                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", $"Failed to show requested root page: {e.Message}", "OK"));
                }
            });
        }

        public static void ShowAsRootPage(Xamarin.Forms.Page page)
        {
            ThreadHelper.RunOnMainThread(delegate
            {
                try
                {
                    var app = Application.Current;
                    // The page is wrapped in a new NavigationPage, and the wrapper's Title is
                    // bound one way to the page's Title, with the page as explicit source, so it
                    // follows the page's current title.
                    app.MainPage = new NavigationPage(page);
                    app.MainPage.SetBinding(Xamarin.Forms.Page.TitleProperty, new Binding("Title", BindingMode.OneWay, null, null, null, page));
                }
                catch (Exception e)
                {
                    Log.Error(nameof(ShowAsRootPage), e);
                    // The alert names the page's type so the failing page can be identified.
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", $"Failed to show requested page: {page.GetType()} {e.Message}", "OK"));
                }
            });
        }
    }
}
