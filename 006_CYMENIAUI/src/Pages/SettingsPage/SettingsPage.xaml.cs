using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using Xamarin.Essentials;

namespace CYMENIA.UI.Pages.SettingsPage
{
    /// <summary>
    /// The settings tab: every option of its SettingsPageModel (pickers, commands) bound in XAML.
    /// </summary>
    public partial class SettingsPage : TabPage.TabPage
    {
        public SettingsPage() : base("Settings Page")
        {
            InitializeComponent();
            AppVersionLabel.Text = $"App Version: {AppInfo.VersionString}";
        }

        /// <summary>
        /// The pickers are set from the stored configuration each time the page shows.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as SettingsPageModel)?.Refresh();
        }

        protected override void OnSafeAppearing()
        {
            OnIsCurrentTabChanged();
        }

        protected override void OnIsCurrentTabChanged()
        {
            // Leaving the tab discards the pages pushed on top of settings.
            if (!IsCurrentTab)
                NavigationUtil.PopToRootAsync(Navigation).Forget();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnIsCurrentTabChanged();
        }
    }
}
