/*
 * Lists organizations that match a search text and lets the user create one or switch to one.
 * Refresh works on a background thread: it syncs through OrganizationManager when a reload is
 * asked for or nothing is cached, retrying once after a login. It then filters and sorts the
 * cached list and rebuilds Items on the main thread. Typing in the search box feeds a buffered
 * stream that calls Refresh(false), which reuses the cache. IsBusy keeps refresh and create from
 * overlapping. Session events keep IsSessionActive notifications current, and that value blocks
 * creating or switching during a recording.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.Util.Testing;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public class OrganizationProfileListPageModel : PageViewModel<object>
    {
        /// <summary>
        /// Full list from the last sync; null until the first load succeeds. Searches filter this
        /// list without syncing again.
        /// </summary>
        private List<Organization> _items;
        private bool _isEmptyNotificationVisible;
        private string _searchFilter = "";
        private Subject<string> _searchFilterChanged;
        /// <summary>
        /// Holds the subscription to the buffered search stream built in the constructor.
        /// </summary>
        private IDisposable _delaySearchRefresh;

        public OrganizationProfileListPageModel() : base(null)
        {
            Title = "Organization Profiles";

            RefreshCommand = new BaseCommand(() => Refresh(true));
            CreateCommand = new BaseCommand(async () => await OnCreateCommand());
            _searchFilterChanged = new Subject<string>();
            // Buffer emits every 2 seconds, or sooner after 100 changes. The empty buffers that
            // arrive every 2 seconds are dropped. For example, typing "abc" within one window
            // gives one buffer of three values and so one Refresh(false).
            _delaySearchRefresh = _searchFilterChanged
                .Buffer(TimeSpan.FromSeconds(2), 100)
                .Where(a => a.Any())
                .ObserveOn(ThreadHelper.MainThreadContext)
                .Subscribe(OnSearchFilterChanged, e => Log.Error("Subscribe searchFilterChanged", e));

            // Lets OnSessionChanged raise IsSessionActive changes when the current session is
            // replaced.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;
        }

        public IList<OrganizationCellViewModel> Items { get; } = new ObservableCollection<OrganizationCellViewModel>();

        public IBaseCommand RefreshCommand { get; private set; }

        public IBaseCommand CreateCommand { get; private set; }

        public bool IsEmptyNotificationVisible
        {
            get => _isEmptyNotificationVisible;
            set => SetProperty(ref _isEmptyNotificationVisible, value, nameof(IsEmptyNotificationVisible));
        }

        public string SearchFilter
        {
            get => _searchFilter;
            set
            {
                if (SetProperty(ref _searchFilter, value, nameof(SearchFilter)))
                {
                    // Only actual changes reach the search stream.
                    _searchFilterChanged.OnNext(_searchFilter);
                }
            }
        }

        /// <summary>
        /// Switching clears the current athlete, sets the organization, syncs athletes and then
        /// selects the first athlete of the new organization or creates one. Finally it pops this
        /// page without animation.
        /// </summary>
        public async Task SelectItem(Organization item)
        {
            if (IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Change Organization", "Cannot change organization during recording.", default(TimeSpan?), "OK");
            }
            else
            {
                var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
                var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
                athleteManager.UpdateCurrent(null);
                orgManager.UpdateCurrent(item);
                await athleteManager.PerformSyncAsync(true, true);
                await athleteManager.SelectFirstOrCreate(orgManager.Current, false);
                await Navigation.PopAsync(false);
            }
        }

        private void InvalidateEmpty()
        {
            // The empty notice stays hidden while a load is running, even though Items was cleared
            // at its start.
            IsEmptyNotificationVisible = !IsBusy && Items.Count == 0;
        }

        private void SetBusy(bool busy)
        {
            IsBusy = busy;
            InvalidateEmpty();
        }

        /// <summary>
        /// Creates a new organization and selects it.
        /// </summary>
        private async Task OnCreateCommand()
        {
            // A second tap while a refresh or create is running is ignored.
            if (IsBusy) return;
            SetBusy(true);
            try
            {
                var cloud = DefaultServiceLocator.Get<ICloudManager>();
                var orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
                if (IsSessionActive)
                {
                    await UIHelper.ShowProgressErrorAsync("Create Organization", "Cannot create organization during recording.", default(TimeSpan?), "OK");
                    return;
                }
                else if (Items.Count > 0 && !cloud.IsLoggedIn)
                {
                    // A first organization can be created without a cloud login; once any are
                    // listed, creating another needs one.
                    await UIHelper.ShowProgressErrorAsync("Login Required", "Login required to create multiple organizations.", default(TimeSpan?), "OK");
                    return;
                }
                string name = await UIHelper.ShowInputBoxAsync("Create Organization", "Enter a name for the organization. e.g Your Company Name, Training Group.", "OK", "Cancel");

                // A null or empty name creates nothing.
                if (!String.IsNullOrEmpty(name))
                {
                    SetBusy(true);
                    try
                    {
                        var newItem = await orgMgr.CreateAsync();
                        newItem.Name = name;

                        await orgMgr.SaveAsync(newItem);

                        // SelectItem switches to the new organization and pops the page; any
                        // failure here is also caught below.
                        await SelectItem(newItem);
                    }
                    catch(Exception x)
                    {
                        Log.Error("create organization error", x);
                        await UIHelper.ShowProgressErrorAsync("Create Organization", "Unexpected error occurred, please try again", default(TimeSpan?),"OK");
                    }
                }
            }
            finally
            {
                // Clears busy on every exit, including the early returns above.
                SetBusy(false);
            }
        }

        public void Refresh(bool reload)
        {
            // The filter is captured before the work starts so the end of the refresh can tell
            // whether the search text changed meanwhile.
            var filter = this.SearchFilter;
            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
            // Cannot refresh if any sync is occurring.
            if (IsBusy) return;
            SetBusy(true);
            // The list empties at once, so it shows no stale rows while loading.
            Items.Clear();
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    await Task.Delay(500);
                    // Search refreshes pass false and reuse _items; a sync happens only on an
                    // explicit reload or when nothing is cached yet.
                    if (reload || _items == null)
                    {
                        try
                        {
                            // If login is required, one login attempt runs and the sync is retried
                            // once. A second failure falls to the outer catch and is only logged.
                            await orgManager.PerformSyncAsync();
                        }
                        catch(Cloud.CloudLoginRequiredException)
                        {
                            // Must login.
                            await AttemptLoginAsync();
                            // We should now be able to sync.
                            await orgManager.PerformSyncAsync();
                        }

                        var orgs = await orgManager.GetAllAsync();
                        _items = orgs;
                    }

                    // Case-insensitive substring match sorted by name; for example, the filter
                    // "lab" matches "Main Lab". An empty filter keeps every item.
                    var found = _items.Where(x => string.IsNullOrEmpty(filter) || x.Name.ToLower().Contains(filter.ToLower())).OrderBy(x => x.Name).ToList();

                    // Items is rebuilt on the main thread; clearing again drops anything added
                    // since the first clear.
                    await ThreadHelper.RunOnMainThreadAsync(async () =>
                    {
                        Items.Clear();

                        foreach (var d in found)
                        {
                            Items.Add(new OrganizationCellViewModel(this, d));
                        }

                        await Task.FromResult(true);
                    }, true);
                }
                catch(Exception x)
                {
                    Log.Error("refresh organizations error", x);
                }
                finally
                {
                    // Busy is cleared even after a failed sync, so later refreshes are not
                    // blocked.
                    SetBusy(false);
                }

                // Search refreshes that arrived while busy returned early at the IsBusy check. If
                // the text changed meanwhile, one more cached refresh runs so the list matches the
                // current filter.
                if (filter != this.SearchFilter)
                {
                    await ThreadHelper.RunOnMainThreadAsync(async () =>
                    {
                        Refresh(false);
                        await Task.FromResult(true);
                    }, true);
                }
            });
        }

        async private Task AttemptLoginAsync()
        {
            // The login call is made on the main thread.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var cloud = DefaultServiceLocator.Get<ICloudManager>();
                await cloud.LoginAsync(false);
            }, true);
        }

        private void OnSearchFilterChanged(IList<string> values)
        {
            // The buffered values are not used; Refresh reads the current SearchFilter itself.
            Refresh(false);
        }

        /// <summary>
        /// True only when a current session exists and has not reached Finished; a missing
        /// application or session manager counts as inactive.
        /// </summary>
        public bool IsSessionActive =>
            VO2Application.Current != null && VO2Application.Current.SessionManager != null && VO2Application.Current.SessionManager.CurrentSession != null && VO2Application.Current.SessionManager.CurrentSession.State != SessionState.Finished;

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
                e.OldSession.StateChanged -= OnSessionStateChanged;
            if (e.NewSession != null)
            {
                // Removing before adding keeps a session reported twice from getting two handlers.
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }
            // Bindings re-read IsSessionActive whenever the session is replaced.
            this.RaisePropertyChanged(nameof(IsSessionActive));
        }

        private void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            // A state change such as reaching Finished can flip IsSessionActive without the
            // session being replaced.
            this.RaisePropertyChanged(nameof(IsSessionActive));
        }
    }
}
