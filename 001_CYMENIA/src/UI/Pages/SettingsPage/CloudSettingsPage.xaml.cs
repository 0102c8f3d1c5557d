/*
 * Drives a cloud account settings screen whose login and logout commands check preconditions, then
 * call the cloud manager. No state is stored here: every bound property reads the current state
 * from the service locator each time it is read. Two message subscriptions raise property-change
 * notifications so bindings read that state again. When the cloud state changes, only the busy
 * flag is refreshed. When the account changes, all four displayed properties are refreshed. The
 * page class can start a login on its first appearance once its XAML view model is in place.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Data.Types;
using CYMENIA.Cloud.Message;
using CYMENIA.Cloud.Threading;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Message;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using CloudAccess = CYMENIA.Cloud.DataSync.DataAccess;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class CloudSettingsViewModel : BaseObservableObject
    {
        public CloudSettingsViewModel()
        {
            LoginCommand = new AsyncCommand(LoginAsync);
            LogoutCommand = new AsyncCommand(LogoutAsync);

            // The handlers only raise notifications because the getters pull fresh values from the
            // cloud manager. The busy flag is the only value refreshed on a state change.
            MessageHelper.Subscribe<CloudStateChangedEvent>(this, (sender, message) =>
            {
                RaisePropertyChanged("IsBusy");
            });
            MessageHelper.Subscribe<CloudUserAccountChangedEvent>(this, (sender, message) =>
            {
                // The returned task is not awaited, so the message handler returns at once.
                OnAccountChanged(message).Forget();
            });
        }

        /// <summary>
        /// Reads the cloud manager on every get, so the value is only as current as the last
        /// notification for this name.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return DefaultServiceLocator.Get<ICloudManager>().IsLoginBusy;
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                return DefaultServiceLocator.Get<ICloudManager>().IsLoggedIn;
            }
        }

        public string CurrentUserDescription
        {
            get
            {
                var userDescription = "Current User: ";
                var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
                // With no current user the text stays as the bare prefix and never shows a null
                // name.
                if (cloudManager.CurrentUser != null)
                {
                    userDescription += $"{cloudManager.CurrentUser.Name} ({cloudManager.CurrentUser.UserAccountId})";
                }
                return userDescription;
            }
        }

        public string LastSyncDescription
        {
            get
            {
                var lastSync = "Last Sync: ";
                var dataSync = DefaultServiceLocator.Get<IDataSyncManager>();

                // Without a recorded sync time only the prefix is shown. Otherwise the time is
                // formatted as 24-hour hour:minute followed by month/day/year.
                if (dataSync.LastSyncTime.HasValue)
                {
                    lastSync += dataSync.LastSyncTime.Value.ToString("HH:mm MM/dd/yyyy");
                }
                return lastSync;
            }
        }

        public IBaseCommand LoginCommand { get; set; }

        public IBaseCommand LogoutCommand { get; set; }

        /// <summary>
        /// Checks run in a fixed order and each one ends the attempt with an alert. First it checks
        /// for an existing login, then for an unfinished recording session, then for no network
        /// access. Only when all pass is the cloud login awaited.
        /// </summary>
        public async Task LoginAsync()
        {
            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();

            if (cloudManager.IsLoggedIn)
            {
                await UIHelper.ShowAlertAsync("Login", "You are already logged in.");
                return;
            }

            // A session that exists but is not complete blocks the login. Having no session, or a
            // completed one, lets it continue.
            if (sessionManager.HasCurrentSession && !sessionManager.CurrentSession.IsComplete)
            {
                await UIHelper.ShowAlertAsync("Session Recording Active", "Finish the current session before logging in, then try again.");
                return;
            }

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await UIHelper.ShowAlertAsync("Internet Required", "Check your connection, then try again.");
                return;
            }

            await cloudManager.LoginAsync();
        }

        public async Task LogoutAsync()
        {
            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();

            if (!cloudManager.IsLoggedIn)
            {
                await UIHelper.ShowAlertAsync("Logout", "You are not logged in.");
                return;
            }

            if (sessionManager.HasCurrentSession && !sessionManager.CurrentSession.IsComplete)
            {
                await UIHelper.ShowAlertAsync("Session Recording Active", "Finish the current session before logging out, then try again.");
                return;
            }

            // Only the exact "Yes" button text continues; any other answer cancels with nothing
            // changed.
            var response = await UIHelper.ShowAlertAsync("Logout", "You will no longer have access to session recordings for the current user. Are you sure?", "Yes", "No");
            if (response == "Yes")
            {
                // The sync is awaited before logout, so it runs while the current user is still
                // logged in.
                await sessionManager.PerformSyncAsync(allowShowUser: true, testConnection: true);
                await cloudManager.LogoutAsync();
            }
        }

        private async Task OnAccountChanged(CloudUserAccountChangedEvent args)
        {
            RaisePropertyChanged("IsBusy");
            RaisePropertyChanged("IsLoggedIn");
            RaisePropertyChanged("CurrentUserDescription");
            RaisePropertyChanged("LastSyncDescription");
            await Task.FromResult(true);
        }
    }

    public partial class CloudSetupPage : BasePage
    {
        #region IPageLifecycle

        /// <summary>
        /// Uses the binding context of the XAML-declared setupView element. If that is not a
        /// CloudSettingsViewModel, nothing happens and the flag stays set for the next appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (StartLoginImmediate)
            {
                var viewModel = setupView.BindingContext as CloudSettingsViewModel;
                if (viewModel != null)
                {
                    // The flag is cleared before the command runs, so later appearances of the
                    // same page do not start another login.
                    StartLoginImmediate = false;
                    if (!viewModel.IsLoggedIn)
                    {
                        viewModel.LoginCommand.Execute(null);
                    }
                }
            }
        }
        #endregion IPageLifecycle

        #region Constructors

        public CloudSetupPage(bool startLoginImediate = false)
            : base("Cloud Settings")
        {
            StartLoginImmediate = startLoginImediate;
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        #endregion Constructors

        /// <summary>
        /// Set from the constructor argument. It is read and cleared only in OnAppearing.
        /// </summary>
        public bool StartLoginImmediate { get; set; }
    }
}
