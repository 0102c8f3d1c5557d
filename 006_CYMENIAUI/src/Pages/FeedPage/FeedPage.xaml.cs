/*
 * Code-behind for the feed tab. When the page appears or becomes the current tab, it sets the
 * title from the current athlete and tells its FeedPageViewModel to select the Feed segment and
 * refresh. When the page is not the current tab, it pops its navigation stack back to the root.
 */
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.TabPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FeedPage
{
    public partial class FeedPage : TabPage.TabPage
    {
        public FeedPage() : base("Feed Page")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        protected override void OnSafeAppearing()
        {
            if (IsCurrentTab)
            {
                UpdateTitle();

                FeedPageViewModel pm = BindingContext as FeedPageViewModel;
                if (pm != null)
                {
                    pm.SelectedTabIndex = (int) MainTab.Feed;
                    // Same as the tab-change path, except that the third Refresh argument is true
                    // here and false there.
                    pm.Refresh(false, true, true);
                }
            }
            else
            {
                // Leaving the tab drops any pushed pages, so the feed reopens at its root; the pop
                // is not awaited.
                ThreadHelper.Forget(NavigationUtil.PopToRootAsync(Navigation));
            }
        }

        protected override void OnIsCurrentTabChanged()
        {
            if (IsCurrentTab)
            {
                UpdateTitle();

                FeedPageViewModel pm = BindingContext as FeedPageViewModel;
                if (pm != null)
                {
                    pm.SelectedTabIndex = (int)MainTab.Feed;
                    pm.Refresh(false, true, false);
                }
            }
            else
            {
                ThreadHelper.Forget(NavigationUtil.PopToRootAsync(Navigation));
            }
        }

        private void UpdateTitle()
        {
            var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
            // No athlete or an empty name gives the plain title; a name N gives "N's Sessions".
            if (athlete == null || string.IsNullOrEmpty(athlete.Name))
            {
                Title = "Sessions";
            }
            else
            {
                Title = athlete.Name + "'s Sessions";
            }
        }
    }
}

namespace CYMENIA.UI.Pages.FeedPage
{
    /// <summary>
    /// Segments of the feed page's list; Feed is the finished sessions (FeedPageViewModel index 0).
    /// </summary>
    public enum MainTab
    {
        Feed = 0
    }
}
