/*
 * Drives the sessions feed. It loads the current athlete's session records, keeps those for the
 * selected tab (complete or not complete), filters them by name, groups them by local start date
 * with the newest first, and publishes the groups as FeedGroups on the main thread. Refresh is the
 * single entry point: the refresh command, athlete and organization changes, tab switches,
 * debounced search text and undo-delete all call it. It is skipped while busy and, unless forced,
 * throttled to once every 12 seconds. The load itself runs on a background thread inside
 * BeginBusy, may sync with the cloud first, caches the records in _itemsCache, and occasionally
 * runs a cleanup job over in-progress sessions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ReviewSessionPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.FeedPage
{
    public class FeedPageViewModel : PageViewModel<object>
    {
        private readonly AthleteProfileManager _athleteManager;
        private readonly OrganizationManager _organizationManager;
        private readonly SessionManager _sessionManager;

#pragma warning disable IDE0069 // Disposable fields should be disposed
        /// <summary>
        /// Holds the subscription to the buffered search-text pipeline built in the constructor.
        /// </summary>
        private IDisposable _delaySearchRefresh;
#pragma warning restore IDE0069 // Disposable fields should be disposed

        private bool _isEmptyNotificationVisible;
        private bool _isAthleteRequiredNotificationVisible;
        /// <summary>
        /// Time of the last load pass, used by the 12-second throttle. DateTime.MinValue makes the
        /// next unforced Refresh run.
        /// </summary>
        private DateTime _lastRefresh;
        /// <summary>
        /// Limits ProcessInProgressSessions to one cleanup run every five minutes.
        /// </summary>
        private DateTime _lastInProgressSessionCleanup;
        /// <summary>
        /// Identification of the athlete seen by the previous Refresh. A different value clears the
        /// feed and forces a reload.
        /// </summary>
        private string _lastUserIdentifier;
        /// <summary>
        /// Records from the last load. When this is null or empty, the next load syncs first.
        /// </summary>
        private IEnumerable<SessionRecord> _itemsCache;
        private string _searchFilter = "";
        private ObservableCollection<FeedGroupViewModel> _feedGroups;
        /// <summary>
        /// Cell whose session was last opened through BeginReviewSession.
        /// </summary>
        private FeedCellViewModel _lastViewedItem;

        private readonly Subject<string> _searchFilterChanged;

        public FeedPageViewModel() : base(null)
        {
            Title = "Sessions";

            RefreshCommand = new BaseCommand(() =>
            {
                // Even though performSync is false, forceReload alone makes the background pass
                // sync before loading.
                Refresh(true, performSync: false);
            });

            ActionsCommand = new BaseCommand(ShowActionsMenu);

            FeedGroups = new ObservableCollection<FeedGroupViewModel>();

            _lastViewedItem = null;
            _lastRefresh = DateTime.MinValue;
            _lastInProgressSessionCleanup = DateTime.MinValue;

            _athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            _organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
            _sessionManager = DefaultServiceLocator.Get<SessionManager>();

            _athleteManager.CurrentChanged += OnAthleteChanged;
            _organizationManager.CurrentChanged += OnOrganizationChanged;

            _searchFilterChanged = new Subject<string>();
            // Batches search-text changes: a batch closes after 3 seconds or 100 values, whichever
            // comes first. Empty batches are dropped, so only windows with typing cause a refresh,
            // delivered on the main thread. For example, typing "run" within 3 seconds yields one
            // batch of three values and one refresh.
            _delaySearchRefresh = _searchFilterChanged
                .Buffer(TimeSpan.FromSeconds(3), 100)
                .Where(a => a.Any())
                .ObserveOn(ThreadHelper.MainThreadContext)
                .Subscribe(OnSearchFilterChanged, (e) =>
                {
                    Log.Error("Subscribe searchFilterChanged", e);
                });
        }

        public IBaseCommand RefreshCommand { get; }
        public IBaseCommand ActionsCommand { get; }

        public bool IsEmptyNotificationVisible
        {
            get => _isEmptyNotificationVisible;
            set => SetProperty(ref _isEmptyNotificationVisible, value);
        }

        public bool IsAthleteRequiredNotificationVisible
        {
            get => _isAthleteRequiredNotificationVisible;
            set => SetProperty(ref _isAthleteRequiredNotificationVisible, value);
        }
        /// <summary>
        /// Read from the sync manager on every access. Refresh raises its change notification in
        /// the finally block of each load pass.
        /// </summary>
        public bool IsSyncUnavailableNotificationVisible => DefaultServiceLocator.Get<IDataSyncManager>().IsSyncUnavailable;

        public string SearchFilter
        {
            get => _searchFilter;
            set
            {
                // Only an actual change of text is pushed onto the search stream.
                if (SetProperty(ref _searchFilter, value))
                {
                    _searchFilterChanged.OnNext(_searchFilter);
                }
            }
        }

        private int _selectedTabIndex;

        /// <summary>
        /// Tab indexes compared against SelectedTabIndex; any index other than INPROGRESS_TAB_INDEX
        /// shows completed sessions.
        /// </summary>
        private const int COMPLETE_TAB_INDEX = 0;
        private const int INPROGRESS_TAB_INDEX = 1;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (SetProperty(ref _selectedTabIndex, value))
                {
                    UpdateSelectedTabContent();
                }
            }
        }

        /// <summary>
        /// Forces a reload because Refresh applies the tab filter only while loading.
        /// </summary>
        private void UpdateSelectedTabContent()
        {
            using (BeginBusy())
            {
            }
            Refresh(forceReload: true);
        }

        public ObservableCollection<FeedGroupViewModel> FeedGroups
        {
            get => _feedGroups;
            private set
            {
                // Replacing the whole collection, as PopulateFeedList does on reset, re-evaluates
                // the empty notice.
                if (SetProperty(ref _feedGroups, value))
                {
                    InvalidateEmpty();
                }
            }
        }

        /// <summary>
        /// Returns at once while busy. Called off the main thread, it re-posts itself there because
        /// it touches FeedGroups and bound flags. When restoreScrollPosition is false, the list is
        /// rebuilt rather than updated in place.
        /// </summary>
        public void Refresh(bool forceReload, bool performSync = false, bool restoreScrollPosition = false)
        {
            if (IsBusy)
            {
                return;
            }

            if (!ThreadHelper.IsOnMainThread)
            {
                ThreadHelper.RunOnMainThread(() =>
                {
                    Refresh(forceReload, performSync, restoreScrollPosition);
                });
                return;
            }

            Athlete user = _athleteManager.Current;
            InvalidateEmpty();
            try
            {
                // With no current athlete it shows the athlete-required notice, empties the feed
                // and stops before any load.
                IsAthleteRequiredNotificationVisible = user == null;
                if (IsAthleteRequiredNotificationVisible)
                {
                    FeedGroups.Clear();
                    return;
                }

                // On the first Refresh the identifier is null, so nothing is cleared. A later
                // switch to another athlete clears the feed and forces a reload.
                if (_lastUserIdentifier != null && !_lastUserIdentifier.Equals(user.Identification))
                {
                    FeedGroups.Clear();
                    forceReload = true;
                }
                _lastUserIdentifier = user.Identification;
            }
            finally
            {
                // Runs in finally so the empty notice also reflects the cleared feed on the early
                // return.
                InvalidateEmpty();
            }

            // Unforced calls within 12 seconds of the last load are dropped. A call 5 seconds
            // after the load does nothing; one 13 seconds after reloads.
            if (!forceReload && (DateTime.Now - _lastRefresh) < TimeSpan.FromSeconds(12))
            {
                return;
            }

            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                // Checked again because another pass may have become busy between scheduling this
                // work and running it.
                if (IsBusy)
                {
                    return;
                }

                // The filter and tab are captured so the check after the pass can tell whether
                // either changed meanwhile.
                var filter = SearchFilter;
                var tabIndex = SelectedTabIndex;
                using (BeginBusy())
                {
                    try
                    {
                        await BusyDelay();

                        // Syncs when the reload is forced, a sync is requested, or nothing is
                        // cached yet.
                        if (forceReload || performSync || _itemsCache == null || !_itemsCache.Any())
                        {
                            await PerformSyncAsync(forceReload);
                        }
                        _lastRefresh = DateTime.Now;

                        var items = await _sessionManager.LoadAllMetaAsync(user);
                        _itemsCache = items.ToList();
                        await ProcessInProgressSessions(user, _itemsCache);

                        IOrderedEnumerable<IGrouping<DateTime, SessionRecord>> dateSources = null;
                        // The in-progress tab keeps every record not in the Complete state. Both
                        // tabs match names case-insensitively as substrings and group by the local
                        // calendar date of StartTime, newest date first.
                        if (tabIndex == INPROGRESS_TAB_INDEX)
                        {
                            dateSources = _itemsCache
                                .Where(x => x.State != SessionState.Complete)
                                .Where(x => string.IsNullOrEmpty(filter) || x.Name.ToLower().Contains(filter.ToLower()))
                                .GroupBy(x => x.StartTime.ToLocalTime().Date)
                                .OrderByDescending(x => x.Key);
                        }
                        else
                        {

                            dateSources = _itemsCache
                                .Where(x => x.State == SessionState.Complete)
                                .Where(x => string.IsNullOrEmpty(filter) || x.Name.ToLower().Contains(filter.ToLower()))
                                .GroupBy(x => x.StartTime.ToLocalTime().Date)
                                .OrderByDescending(x => x.Key);
                        }

                        var viewModels = new List<FeedGroupViewModel>();
                        foreach (var dateSource in dateSources)
                        {
                            var groupModel = new FeedGroupViewModel(dateSource.Key);
                            // Within a day, cells are ordered newest first. Days with no cells are
                            // not added.
                            groupModel.Model = dateSource
                                .OrderByDescending(x => x.StartTime)
                                .Select(x => new FeedCellViewModel(this, groupModel, x))
                                .ToList();
                            if (groupModel.Model != null && groupModel.Model.Count > 0)
                            {
                                viewModels.Add(groupModel);
                            }
                        }
                        // Rebuilds the list unless restoreScrollPosition is true, in which case
                        // existing groups are updated in place where possible.
                        await PopulateFeedList(viewModels, !restoreScrollPosition);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Feed Refresh: " + e.Message, e);
                    }
                    finally
                    {
                        // Runs even after an error, so the sync-unavailable banner always reflects
                        // the latest sync state.
                        RaisePropertyChanged(nameof(IsSyncUnavailableNotificationVisible));
                    }
                }

                // If the filter or tab changed while this pass ran, the throttle is cleared and
                // another refresh runs with the new text and tab.
                if (filter != SearchFilter || tabIndex != SelectedTabIndex)
                {
                    _lastRefresh = DateTime.MinValue;
                    Refresh(false);
                }
            });
        }

        /// <summary>
        /// Skips when a session is currently active or there are no records, and runs at most once
        /// every five minutes. The timestamp is set before the job starts, so a failing job still
        /// waits five minutes before the next try.
        /// </summary>
        private async Task ProcessInProgressSessions(Athlete athlete, IEnumerable<SessionRecord> sessionItems)
        {
            if ((_sessionManager.HasCurrentSession) || (sessionItems.Count() < 1))
            {
                return;
            }

            if ((DateTime.Now - _lastInProgressSessionCleanup) < TimeSpan.FromMinutes(5))
            {
                return;
            }
            _lastInProgressSessionCleanup = DateTime.Now;

            var job = new InProgressSessionCleanupJob();
            await job.InitializeAsync();
            foreach (var item in sessionItems)
            {
                await job.ProcessSessionAsync(athlete, item);
            }
        }

        private async Task PopulateFeedList(IList<FeedGroupViewModel> viewModels, bool reset)
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                // The collection is replaced wholesale on reset or when the number of groups
                // changed. With equal counts, only positions whose new group does not Equal the
                // old one are swapped.
                if (reset || FeedGroups.Count != viewModels.Count)
                {
                    FeedGroups.Clear();
                    FeedGroups = new ObservableCollection<FeedGroupViewModel>(viewModels);
                }
                else
                {
                    for (int i = 0; i < viewModels.Count(); i++)
                    {
                        var vm = i < FeedGroups.Count ? FeedGroups[i] : null;
                        var item = viewModels[i];
                        if (vm == null)
                        {
                            // append
                            FeedGroups.Insert(i, item);
                        }
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
                        else if (!vm.Equals(item))
#pragma warning restore CS0252 // Possible unintended reference comparison; left hand side needs cast
                        {
                            FeedGroups[i] = item;
                        }
                    }
                }
                await NoOp.Task();

            });
        }

        /// <summary>
        /// Athlete changes force a full reload.
        /// </summary>
        private void OnAthleteChanged(object sender, EventArgs args)
        {
            Refresh(true);
        }

        private void OnOrganizationChanged(object sender, EventArgs args)
        {
            // Organization changes force a full reload, just as athlete changes do.
            Refresh(true);
        }

        /// <summary>
        /// The batched values are ignored because Refresh reads SearchFilter itself. Clearing
        /// _lastRefresh bypasses the 12-second throttle.
        /// </summary>
        private void OnSearchFilterChanged(IList<string> values)
        {
            _lastRefresh = DateTime.MinValue;
            Refresh(false);
        }

        /// <summary>
        /// A login-required error leads to an interactive login and a forced sync. Other errors are
        /// logged and an alert is shown without awaiting, so the pass goes on to load local
        /// records.
        /// </summary>
        private async Task PerformSyncAsync(bool force)
        {
            try
            {
                await _sessionManager.PerformSyncAsync(null, force).ConfigureAwait(false);
            }
            catch (Cloud.CloudLoginRequiredException)
            {
                await AttemptLoginAsync();
            }
            catch (Exception e)
            {
                Log.Error("Feed page Data Sync Failed: " + e.Message, e);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Sync Failed", "There was a problem attempting to sync data with PeldeTix Cloud. Check your internet connection and please try again.", "OK"));
            }
        }

        private async Task AttemptLoginAsync()
        {
            // The login runs on the main thread, followed by a forced sync. Exceptions thrown here
            // are not caught by PerformSyncAsync; they reach Refresh's catch, which logs them.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await DefaultServiceLocator
                    .Get<Cloud.ICloudManager>()
                    .LoginAsync(null, false, false);
            });
            await _sessionManager.PerformSyncAsync(null, true);
        }

        /// <summary>
        /// The empty notice shows only when the athlete notice is hidden, nothing is busy, and
        /// there are no groups.
        /// </summary>
        private void InvalidateEmpty()
        {
            IsEmptyNotificationVisible = !IsAthleteRequiredNotificationVisible &&
                !IsBusy &&
                FeedGroups.Count == 0;
        }

        /// <summary>
        /// Each busy change re-evaluates the empty notice, so it never shows while a load is
        /// running.
        /// </summary>
        public override void OnInvalidateIsBusy()
        {
            base.OnInvalidateIsBusy();
            InvalidateEmpty();
        }

        /// <summary>
        /// Requires a current athlete. On success it forces a reload with sync so the restored
        /// session appears; the alerts are not awaited.
        /// </summary>
        async Task UndoDelete()
        {
            var manager = DefaultServiceLocator.Get<SessionManager>();
            var user = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
            if (user == null)
            {
                return;
            }
            try
            {
                var result = await manager.UndoDeleteAsync(user);
                if (result)
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Restored", "The most recent deleted session was restored", "OK"));
                    Refresh(true, true);
                }
                else
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Not Found", "There is no recent deleted session to restore", "OK"));
                }
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error during undo delete " + e.Message, e);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during undo delete.", "OK"));
            }
        }

        private void ShowActionsMenu()
        {
            // The chosen option is handled in a continuation. "Undo Delete" starts the undo
            // without awaiting it, and Refresh moves itself to the main thread if needed.
            UIHelper.ShowActionSheetAsync(null, "Cancel", "Undo Delete").ContinueWith((task) =>
            {
                var result = task.Result;
                switch (result)
                {
                    case "Undo Delete":
                        ThreadHelper.Forget(UndoDelete());
                        break;
                    case "Refresh":
                        Refresh(true);
                        break;
                }
            });
        }

        public async Task BeginReviewSession(FeedCellViewModel model, Session session)
        {
            // Records the opened cell before pushing the review page for the session.
            _lastViewedItem = model;
            await NavigationUtil.PushAsync(Navigation, new ReviewSessionPage.ReviewSessionPage(session));
        }
    }
}
