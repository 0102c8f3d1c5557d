/*
 * Code-behind for the athlete profile tab. It reports tab activation to its
 * AthleteProfilePageModel binding context as PageAppearing or PageDisappearing. When the tab stops
 * being current, it also pops its navigation stack back to the root page. Appearing goes through
 * the same tab check, so appearing while another tab is current is reported as disappearing.
 */
using System.Linq;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.LogPage;
using CYMENIA.UI.Pages.SettingsPage;
using CYMENIA.UI.Pages.TabPage;
using CYMENIA.UI.Pages.TestPage;
using CYMENIA.UI.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AthleteProfilePage : TabPage.TabPage
    {
        public AthleteProfilePage() : base("Athlete Profile Page")
        {
            InitializeComponent();
        }

        protected override void OnSafeAppearing()
        {
            OnIsCurrentTabChanged();
        }

        protected override void OnIsCurrentTabChanged()
        {
            if (IsCurrentTab)
            {
                AthleteProfilePageModel pageModel = BindingContext as AthleteProfilePageModel;
                if (pageModel != null)
                {
                    pageModel.PageAppearing();
                }
            }
            else
            {
                AthleteProfilePageModel pageModel = BindingContext as AthleteProfilePageModel;
                if (pageModel != null)
                {
                    pageModel.PageDisappearing();
                }
                // Leaving the tab discards every page pushed from it, and the pop is not awaited.
                ThreadHelper.Forget(Navigation.PopToRootAsync());
            }
        }

        /// <summary>
        /// Disappearing always tells the model PageDisappearing, whether or not the tab is still
        /// the current one.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AthleteProfilePageModel pageModel = BindingContext as AthleteProfilePageModel;
            if (pageModel != null)
            {
                pageModel.PageDisappearing();
            }
        }
    }
}
