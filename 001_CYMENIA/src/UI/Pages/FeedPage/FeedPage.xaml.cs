/*
 * Hosts the session feed as a tab. When this page becomes the current tab, or appears while it is
 * current, it sets the title from the current athlete and asks the bound FeedPageViewModel to
 * refresh. Leaving the tab pops its navigation stack back to the feed.
 */
using CYMENIA.Data;
using CYMENIA.Threading;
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
            // Appearing goes through the tab handler, so both paths share one title update and
            // refresh.
            OnIsCurrentTabChanged();
        }

        protected override void OnIsCurrentTabChanged()
        {
            if (IsCurrentTab)
            {
                UpdateTitle();
                FeedPageViewModel vm = BindingContext as FeedPageViewModel;

                if (vm != null)
                {
                    vm.Refresh();
                }
            }
            else
            {
                ThreadHelper.Forget(Navigation.PopToRootAsync());
            }
        }

        void UpdateTitle()
        {
            AthleteProfileManager manager = DefaultServiceLocator.Get<AthleteProfileManager>();
            Athlete athlete = manager.Current;
            // A null athlete or a blank name gives "Sessions"; a name X gives "X's Sessions".
            Title = athlete == null || string.IsNullOrEmpty(athlete.Name) ? "Sessions" : athlete.Name + "'s Sessions";
        }
    }
}
