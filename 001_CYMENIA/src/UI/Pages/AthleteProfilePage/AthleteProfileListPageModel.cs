/*
 * Backs the athlete list: it loads the current organization's athletes, filters them by the search
 * text and fills Items with one AthleteCellViewModel per match, sorted by name. Refresh checks
 * state on the main thread, syncs and loads on a background thread, then adds rows back on the
 * main thread. IsBusy stops refreshes and creates from overlapping and also controls the empty
 * notice. Search edits are batched before they refresh from the cached list. Selecting, creating
 * and changing organization are refused while a recording session is active, and session events
 * keep IsSessionActive notifications current.
 */
using Microsoft.AppCenter.Analytics;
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
using CYMENIA.Threading;
using CYMENIA.UI.Pages.OrganizationProfilePage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    public class AthleteProfileListPageModel : PageViewModel<object>
    {
        #region Fields

        private Organization _currentOrganization = null;
        /// <summary>
        /// Unfiltered athletes from the last load; Refresh(false) reuses them and loads only while
        /// this is still null.
        /// </summary>
        private List<Athlete> _items = null;
        private bool _isEmptyNotificationVisible;
        private Subject<string> _searchFilterChanged;
        private IDisposable _delaySearchRefresh;

        #endregion

        public AthleteProfileListPageModel() : base(null)
        {
            Title = "Athlete Profiles";
            RefreshCommand = new BaseCommand(() => Refresh(true));
            CreateProfileCommand = new BaseCommand(async () => await OnCreateProfileCommand());
            ChangeOrganizationCommand = new BaseCommand(async () => await OnChangeOrganizationCommand());

            _searchFilterChanged = new Subject<string>();
            // A batch closes every 2 seconds or at 100 changes, whichever comes first, and empty
            // batches are dropped. Edits falling in the same window therefore cause one refresh,
            // delivered on the main thread. Stream errors are only logged.
            _delaySearchRefresh = _searchFilterChanged.Buffer(TimeSpan.FromSeconds(2), 100).Where(a => a.Any()).ObserveOn(ThreadHelper.MainThreadContext)
                .Subscribe(OnSearchFilterChanged, e => { Log.Error("Subscribe searchFilterChanged", e); });
            // Session changes re-raise IsSessionActive so bindings follow recording start and
            // stop.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;
        }

        #region Public Properties

        public IBaseCommand RefreshCommand { get; private set; }
        public IBaseCommand CreateProfileCommand { get; private set; }
        public IBaseCommand ChangeOrganizationCommand { get; private set; }

        public IList<AthleteCellViewModel> Items { get; } = new ObservableCollection<AthleteCellViewModel>();

        public bool CanChangeOrganization { get { return false; } }
        private string _searchFilter = "";
        public Organization CurrentOrganization { get { return _currentOrganization; } private set { SetProperty(ref _currentOrganization, value); } }
		public bool IsEmptyNotificationVisible { get { return _isEmptyNotificationVisible; } set { SetProperty(ref _isEmptyNotificationVisible, value); } }
        /// <summary>
        /// Only a value that SetProperty reports as changed is pushed into the search stream, so
        /// assigning the same text again triggers no refresh.
        /// </summary>
        public string SearchFilter { get { return _searchFilter; } set { if (SetProperty(ref _searchFilter, value)) { _searchFilterChanged.OnNext(_searchFilter); } } }

        #endregion

        #region Public Methods

        public async Task SelectUser(Athlete user)
        {
            // If no session is active, the athlete becomes current and the page pops without
            // animation.
            if(IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Change profile", "Cannot change athletes during recording.");
                return;
            }
            DefaultServiceLocator.Get<AthleteProfileManager>().UpdateCurrent(user);
            await Navigation.PopAsync(false);
        }
        #endregion

        #region Private Methods

        async Task OnCreateProfileCommand()
        {
            // Re-entry is ignored while busy; the finally block clears busy on every exit,
            // including the early return during recording.
            if (IsBusy)
            {
                return;
            }

            SetBusy(true);

            try
            {
                if (IsSessionActive)
                {
                    await UIHelper.ShowProgressErrorAsync("Create profile", "Cannot create athletes during recording.");
                    return;
                }
                string name = await UIHelper.ShowInputBoxAsync("Create Athlete", "Enter a name for the athlete", "OK", "Cancel");
                // A null or empty answer creates nothing.
                if (!string.IsNullOrEmpty(name))
                {
                    try
                    {
                        OrganizationManager organizationMgr = DefaultServiceLocator.Get<OrganizationManager>();
                        AthleteProfileManager userMgr = DefaultServiceLocator.Get<AthleteProfileManager>();
                        // With no current organization, the entered name is dropped without a
                        // message.
                        if (organizationMgr.Current != null)
                        {
                            Athlete newAthlete = await userMgr.CreateAsync(organizationMgr.Current);
                            newAthlete.Name = name;
                            await userMgr.SaveAsync(newAthlete);
                            // SelectUser checks recording state again and pops this page, so the
                            // list itself is not refreshed here.
                            await SelectUser(newAthlete);
                        }
                    }
                    catch(Exception x)
                    {
                        Log.Error("create athlete error", x);
                        await UIHelper.ShowProgressErrorAsync("Create profile", "Unexpected error occurred, please try again");
                    }
                    
                }
            }
            finally
            {
                SetBusy(false);
            }
        }

        async Task OnChangeOrganizationCommand()
        {
            if (IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Change profile", "Cannot change organization during a recording.");
                return;
            }
            // The organization list is pushed only when it is not already on top, so repeated
            // refreshes or taps don't stack copies of it.
            if (Navigation.NavigationStack.LastOrDefault() as OrganizationProfileListPage == null)
            {
                await Navigation.PushAsync(new OrganizationProfileListPage());
            }
        }

		void InvalidateEmpty()
		{			
			// The notice appears only when idle with no rows, so it stays hidden while a load has
			// just cleared Items.
			IsEmptyNotificationVisible = !IsBusy && Items.Count == 0;
		}

        void SetBusy(bool busy)
        {
            IsBusy = busy;
            InvalidateEmpty();
        }

        public void Refresh(bool reloadUsers)
        {
            // Every step starts on the main thread, and the caller does not wait for the refresh
            // to finish.
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                OrganizationManager orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
                AthleteProfileManager userMgr = DefaultServiceLocator.Get<AthleteProfileManager>();
                CurrentOrganization = orgMgr.Current;
                // With no organization chosen, the user is sent to pick one instead of loading
                // athletes; during recording that request is refused.
                if (CurrentOrganization == null)
                {
                    await OnChangeOrganizationCommand();
                    return;
                }

                //
                // allow for empty athlete filter
                //
                string filter = SearchFilter;

                if (IsBusy)
                {
                    return;
                }

                SetBusy(true);

                // Rows are cleared before the background load, so the list stays empty until the
                // results arrive.
                Items.Clear();
                ThreadHelper.Forget(ThreadHelper.RunOnBackgroundThread(async () =>
                {
                    try
                    {
                        await Task.Delay(500);

                        if (reloadUsers || _items == null)
                        {
                            //
                            // try refresh the cloud sync.
                            //
                            await userMgr.PerformSyncAsync(false, true);
                            // If the second sync throws CloudLoginRequiredException, one login
                            // runs and the sync is retried once. Failures of the first sync or of
                            // the retry go to the outer catch and are only logged.
                            int attempts = 0;
                            try
                            {
                                await userMgr.PerformSyncAsync(false, false);
                            }
                            catch (CloudLoginRequiredException)
                            {
                                attempts = 1;
                            }

                            if (attempts == 1)
                            {
                                await AttemptLoginAsync();
                                await userMgr.PerformSyncAsync(false, false);
                            }

                            // The cache is refilled with every athlete of the organization,
                            // unfiltered.
                            _items = await userMgr.GetAllAsync(CurrentOrganization);
                        }
                        // Names are matched as case-insensitive substrings: for example, the
                        // filter "an" keeps "Dana" and "ANNA". An empty filter keeps everyone, and
                        // athletes with a null name appear only then.
                        var found = _items.Where(x => string.IsNullOrEmpty(filter) || (x.Name != null && x.Name.ToLower().Contains(filter.ToLower())))
                                            .OrderBy(x => x.Name).ToList();
                        // Rows are added to the bound ObservableCollection on the main thread.
                        await ThreadHelper.RunOnMainThreadAsync(async () =>
                        {
                            foreach (Athlete athlete in found)
                            {
                                Items.Add(new AthleteCellViewModel(this, athlete));
                            }
                            await Task.FromResult(true);
                        });
                    }
                    catch (Exception x)
                    {
                        Log.Error("refresh athletes error", x);
                    }
                    finally
                    {
                        // Busy is cleared even after a failure, so later refreshes are not
                        // blocked.
                        SetBusy(false);
                    }
                    // If the search text changed during the load, the shown rows are stale.
                    // Another pass then filters the cache, reloading only if nothing was cached.
                    if (filter != SearchFilter)
                    {
                        Refresh(false);
                    }
                }));
            }));
        }

        async Task AttemptLoginAsync()
        {
            // Login is dispatched to the main thread and awaited before the sync is retried.
            await ThreadHelper.RunOnMainThreadAsync(async () => await DefaultServiceLocator.Get<ICloudManager>().LoginAsync(false));
        }
        #endregion
        /// <summary>
        /// The batched strings are ignored, because Refresh reads the current SearchFilter itself.
        /// </summary>
        private void OnSearchFilterChanged(IList<string> values)
        {
            Refresh(false);
        }
        public bool IsSessionActive
        {
            get
            {
                // A session counts as active in any state except Stopped; a missing application,
                // manager or session counts as inactive.
                return VO2Application.Current != null &&
                        VO2Application.Current.SessionManager != null &&
                            VO2Application.Current.SessionManager.CurrentSession != null &&
                                    VO2Application.Current.SessionManager.CurrentSession.State != SessionState.Stopped;
            }
        }

        void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= OnSessionStateChanged;
            }
            if (e.NewSession != null)
            {
                // Removing the handler before adding it keeps only one subscription if the same
                // session is announced twice.
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }
            RaisePropertyChanged(nameof(IsSessionActive));
        }

        void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsSessionActive));
        }

    }
}
