/*
 * Page model behind the organization list: it loads organizations from the organization manager,
 * syncing first when needed, filters them by the search text and exposes them as cell view models,
 * and lets the user pick or create the current organization. Refresh loads on a background thread
 * inside a busy scope and rebuilds Items on the main thread. Search edits reach it through a
 * buffered Rx subject, not directly. Selection and creation are refused while a recording session
 * is active, and session events are tracked so bindings to IsSessionActive update. Creating an
 * organization saves and syncs it, then runs the same selection path and pops the page on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public class OrganizationProfileListPageModel : PageViewModel<object>
    {
        /// <summary>
        /// Last full, unfiltered list from GetAllAsync; Refresh syncs before loading when this is
        /// null or empty.
        /// </summary>
        private List<Organization> _items;
        private bool _isEmptyNotificationVisible;
        private Subject<string> _searchFilterChanged;
        private IDisposable _delaySearchRefresh;
        /// <summary>
        /// User seen by the previous Refresh; a different account id, or null on either side,
        /// forces a reloading sync.
        /// </summary>
        private UserAccountModel _currentUser;

        private readonly OrganizationManager _orgManager = DefaultServiceLocator.Get<OrganizationManager>();

        /// <summary>
        /// Bound list, filled only on the main thread by Refresh; its count also drives the empty
        /// notice and the login check during creation.
        /// </summary>
        public IList<OrganizationCellViewModel> Items { get; } = new ObservableCollection<OrganizationCellViewModel>();

        public OrganizationProfileListPageModel() : base(null)
        {
            Title = "Organization Profiles";

            RefreshCommand = new BaseCommand(() => { Refresh(true); });
            CreateCommand = new BaseCommand(async () => { await OnCreateCommand(); });

            _searchFilterChanged = new Subject<string>();
            // Emits a batch every 2 seconds, or as soon as 100 edits pile up. Empty batches are
            // dropped, so a burst of typing leads to one Refresh on the main thread rather than
            // one per keystroke.
            _delaySearchRefresh = _searchFilterChanged.Buffer(TimeSpan.FromSeconds(2), 100)
                .Where(a => a.Any()).ObserveOn(ThreadHelper.MainThreadContext)
                .Subscribe(OnSearchFilterChanged, e => Log.Error("Subscribe searchFilterChanged", e));

            // Subscribes to the current session now, if there is one, and to later sessions
            // through OnSessionChanged, so change notices for IsSessionActive keep firing.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;
            if (DefaultServiceLocator.Get<SessionManager>().CurrentSession != null)
                DefaultServiceLocator.Get<SessionManager>().CurrentSession.StateChanged += OnSessionStateChanged;
        }

        public IBaseCommand RefreshCommand { get; private set; }
        
        public IBaseCommand CreateCommand { get; private set; }

        public bool IsEmptyNotificationVisible
        {
            get { return _isEmptyNotificationVisible; }
            set { SetProperty(ref _isEmptyNotificationVisible, value); }
        }

        public bool IsSyncUnavailableNotificationVisible
        {
            // Read live from the sync manager on each access; Refresh raises its change notice
            // whenever a load ends.
            get { return DefaultServiceLocator.Get<IDataSyncManager>().IsSyncUnavailable; }
        }

        private string _searchFilter = "";
        public string SearchFilter
        {
            get
            {
                return _searchFilter;
            }
            set
            {
                // Only a real change is pushed to the subject, so setting the same text again
                // starts no refresh.
                if (SetProperty(ref _searchFilter, value))
                {
                    _searchFilterChanged.OnNext(_searchFilter);
                }
            }
        }


        /// <summary>
        /// Returns true only when a current organization is set and no local data migration page
        /// had to be shown. Picking the organization that is already current skips the update and
        /// sync and returns true. Errors are logged, shown in a fire-and-forget alert and return
        /// false.
        /// </summary>
        public async Task<bool> SelectItem(Organization item)
        {

            if (IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Change Organization", "Cannot change organization during recording.", null, "OK");
                return false;
            }

            if (item == null)
            {
                return false;
            }

            using (BeginBusy())
            {
                try
                {
                    var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
                    // Switching organizations syncs athlete profiles and makes sure one is
                    // selected for the new current organization before the migration check runs.
                    if (_orgManager.Current == null || !_orgManager.Current.IdentificationEquals(item))
                    {
                        await _orgManager.UpdateCurrent(item);
                        await athleteManager.PerformSyncAsync(null, true, true);
                        await athleteManager.SelectFirstOrCreate(_orgManager.Current, false);

                        var migration = new MigrateDataViewModel(MigrateDataMode.LocalDataMigration, MigrateDataCompletionAction.ShowComfirmationAndUpdateRootPage, true);
                        // When migration is needed, the migration page is pushed without awaiting
                        // and false is returned, so a caller such as creation doesn't pop the list
                        // page.
                        if (await migration.IsRequiredAsync())
                        {
                            var m = new LocalDataMigrationPage(new LocalDataMigrationPageViewModel(migration));
                            ThreadHelper.Forget(NavigationUtil.PushAsync(GetNavigation(), m));
                            return false;
                        }
                    }

                    return _orgManager.Current != null;
                }
                catch(Exception ex)
                {
                    Log.Error("error selecting organization. " + ex.Message, ex);

                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error, please try again.", "OK"));
                }
            }

            return false;
        }

        private void InvalidateEmpty()
        {
            // Hidden while busy, so the Clear at the start of Refresh doesn't flash the empty
            // notice while loading.
            IsEmptyNotificationVisible = !IsBusy && Items.Count == 0;
        }

        public override void OnInvalidateIsBusy()
        {
            base.OnInvalidateIsBusy();
            InvalidateEmpty();
        }

        private async Task OnCreateCommand()
        {
            // Stops a second create while another operation holds the busy scope.
            if (IsBusy)
            {
                return;
            }

            using (BeginBusy())
            {
                var cloudMgr = DefaultServiceLocator.Get<ICloudManager>();

                if (IsSessionActive)
                {
                    await UIHelper.ShowProgressErrorAsync("Create Organization", "Cannot create organization during recording.", null, "OK");
                    return;
                }
                else if (Items.Count > 0 && !cloudMgr.IsLoggedIn)
                {
                    await UIHelper.ShowProgressErrorAsync("Login Required", "Northpeak Sync login required to create multiple organizations. Go to the settings tab to login.", null, "OK");
                    return;
                }

                var name = await UIHelper.ShowInputBoxAsync("Create Organization", "Enter a name for the organization.\n e.g Your Company Name, Training Group. Minimum 3 characters", "OK", "Cancel");
                // The trimmed name must be at least 3 characters: "  ab " trims to "ab" and is
                // ignored, as is a null or empty reply.
                if (!string.IsNullOrEmpty(name) && name.Trim().Length >= 3)
                {
                    try
                    {
                        var newItem = await _orgManager.CreateAsync();
                        newItem.Name = name.Trim();
                        await _orgManager.SaveAsync(newItem);
                        // Syncs before selection so the new organization is pushed through the
                        // sync; on successful selection the list page is popped.
                        await _orgManager.PerformSyncAsync(null, true, true);

                        if (await SelectItem(newItem))
                        {
                            await NavigationUtil.PopAsync(Navigation);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("create organization error", ex);
                        await UIHelper.ShowProgressErrorAsync("Create Organization", "Unexpected error occurred, please try again", null, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while busy, and re-dispatches itself to the main thread because Items and
        /// the busy scope are touched here. reload forces a sync, and the filter is captured now so
        /// a later change can be detected.
        /// </summary>
        public void Refresh(bool reload)
        {
            if (IsBusy)
            {
                return;
            }

            if (!ThreadHelper.IsOnMainThread)
            {
                ThreadHelper.RunOnMainThread(() => Refresh(reload));
                return;
            }

            var filter = SearchFilter;
            // The busy scope is released in the finally below, on the background thread, whether
            // loading succeeds or fails.
            var context = BeginBusy();
            Items.Clear();

            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    await BusyDelay();

                    var user = _currentUser;
                    _currentUser = DefaultServiceLocator.Get<ICloudManager>().CurrentUser;
                    // The first call always reloads, since no previous user is known; with no
                    // signed-in user, every call reloads.
                    if (user == null || _currentUser == null || user.UserAccountId != _currentUser.UserAccountId)
                    {
                        reload = true;
                    }

                    if (reload || _items == null || !_items.Any())
                    {
                        await PerformSyncAsync(reload);
                    }

                    _items = await _orgManager.GetAllAsync();
                    if (!_items.Any() && DefaultServiceLocator.Get<IDataSyncManager>().Mode == DataSyncMode.Disabled)
                    {
                        await UIHelper.ShowProgressErrorAsync("Data sync disabled", "Enable data synchronization in the setting tab to load all available organizations.", null, "OK");
                    }

                    // Case-insensitive substring match ordered by name: filter "ab" keeps "Alabama
                    // Club" because "alabama club" contains "ab"; an empty filter keeps every
                    // item.
                    var found = _items.Where(x => string.IsNullOrEmpty(filter) || x.Name.ToLower().Contains(filter.ToLower())).OrderBy(x => x.Name).ToList();

                    await ThreadHelper.RunOnMainThreadAsync(async () =>
                    {
                        // Rebuilt on the main thread from the filtered result, replacing whatever
                        // the list holds.
                        Items.Clear();
                        foreach (var item in found)
                        {
                            Items.Add(new OrganizationCellViewModel(this, item));
                        }

                        await NoOp.Task();
                    });
                }
                catch (Exception e)
                {
                    Log.Error($"organization list refresh Failed: {e.Message}", e);
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Refresh Organization List Failed", 
                        "There was a problem attempting to load the organization list. Please try again.", "OK"));
                }
                finally
                {
                    RaisePropertyChanged(nameof(IsSyncUnavailableNotificationVisible));
                    context.Dispose();
                }

                // Runs after this load's busy scope is released, so if the search text changed
                // during loading, a fresh Refresh picks up the new filter.
                if (filter != SearchFilter)
                {
                    Refresh(false);
                }
            });
        }

        /// <summary>
        /// Sync failures don't stop Refresh. A login-required error leads to a login and a forced
        /// sync; any other error is logged and alerted while the local list still loads.
        /// </summary>
        private async Task PerformSyncAsync(bool force)
        {
            try
            {
                await _orgManager.PerformSyncAsync(null, force);
            }
            catch (CloudLoginRequiredException)
            {
                await AttemptLoginAsync();
            }
            catch (Exception e)
            {
                Log.Error($"Data Sync Failed: {e.Message}", e);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Sync Failed", "There was a problem attempting to sync data with Northpeak Sync. Check your internet connection and please try again.", "OK"));
            }
        }

        private async Task AttemptLoginAsync()
        {
            // Login runs on the main thread; errors from it or from the following forced sync
            // propagate to the catch in Refresh.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await DefaultServiceLocator.Get<ICloudManager>().LoginAsync();
            });

            await _orgManager.PerformSyncAsync(null, true);
        }

        private void OnSearchFilterChanged(IList<string> values)
        {
            // The buffered values are ignored because Refresh reads SearchFilter itself.
            Refresh(false);
        }

        public bool IsSessionActive
        {
            get
            {
                var sessionManager = DefaultServiceLocator.Get<SessionManager>();
                return sessionManager != null &&
                    sessionManager.CurrentSession != null &&
                    sessionManager.CurrentSession.State != SessionState.Ready; // session must be at least initialized to be considered active
            }
        }

        void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            // Detaching the old session, and using -= before += on the new one, keeps a single
            // state handler registered even if the constructor already attached it.
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= OnSessionStateChanged;
            }

            if (e.NewSession != null)
            {
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }

            RaisePropertyChanged(nameof(IsSessionActive));
        }

        void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            // Any state change may move the session into or out of Ready, so the derived property
            // is re-announced.
            RaisePropertyChanged(nameof(IsSessionActive));
        }
    }
}
