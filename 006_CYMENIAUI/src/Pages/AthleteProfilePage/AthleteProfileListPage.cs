/*
 * Lists the athletes of the current organization and lets the user search them, pick one, or
 * create one, while blocking these changes during an active recording session. When the page
 * appears it calls RefreshAsync on its model. The model syncs first when needed, then loads
 * athletes on a background thread, filters and sorts them, and fills Items on the main thread with
 * one AthleteCellViewModel per athlete. Each cell calls back into the model's SelectUser, which
 * makes that athlete current and pops the page. Search text changes are batched through a Reactive
 * subject before they trigger a refresh, and session events keep IsSessionActive bindings current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.OrganizationProfilePage;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    /// <summary>
    /// Wraps one Athlete for a list cell; selection is passed on to the owning page model rather
    /// than handled here.
    /// </summary>
    public class AthleteCellViewModel : ViewModel<Athlete>
    {
        private readonly AthleteProfileListPageModel _parentPageModel;

        public AthleteCellViewModel(AthleteProfileListPageModel page, Athlete user)
            : base(user)
        {
            _parentPageModel = page;
            SelectUserCommand = new BaseCommand(OnSelectUser);
        }

        public IBaseCommand SelectUserCommand { get; }

        /// <summary>
        /// Null or empty names fall back to a placeholder so a cell never shows a blank name.
        /// </summary>
        public string Name => !string.IsNullOrEmpty(Model.Name) ? Model.Name : "<No Name>";

        public string DateOfBirth => Model.BirthDate.ToShortDateString();

        public bool IsSelected
        {
            get
            {
                // Computed on each read from the profile manager's current athlete and compared by
                // identification rather than by reference; nothing here raises a change
                // notification for it.
                var currentUser = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                return currentUser != null && currentUser.IdentificationEquals(Model);
            }
        }

        private void OnSelectUser()
        {
            // Fire-and-forget: the command returns at once, and SelectUser handles the recording
            // check and navigation itself.
            _parentPageModel.SelectUser(Model).Forget();
        }
    }

    public partial class AthleteProfileListPage : BasePage
    {
        public AthleteProfileListPage()
            : base("Athlete Profiles")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var bindingContext = this.BindingContext as AthleteProfileListPageModel;
            if (bindingContext != null)
            {
                // Passing false avoids forcing a sync, though RefreshAsync still forces one when
                // the organization changed or no athletes are cached.
                bindingContext.RefreshAsync(false).Forget();
            }
        }
    }

    public class AthleteProfileListPageModel : PageViewModel<object>
    {
        private readonly OrganizationManager _orgManager = DefaultServiceLocator.Get<OrganizationManager>();
        private readonly AthleteProfileManager _athleteMgr = DefaultServiceLocator.Get<AthleteProfileManager>();
        private Organization _currentOrganization;
        /// <summary>
        /// Caches the last unfiltered list from the manager, while Items holds only the filtered,
        /// sorted cell models built from it.
        /// </summary>
        private List<Athlete> _items;
        private bool _isEmptyNotificationVisible;
        private string _searchFilter = "";
        private readonly System.Reactive.Subjects.Subject<string> _searchFilterChanged;
        private readonly IDisposable _delaySearchRefresh;

        /// <summary>
        /// An ObservableCollection, so a bound list updates as cells are added; it is only changed
        /// on the main thread.
        /// </summary>
        public IList<AthleteCellViewModel> Items { get; } = new System.Collections.ObjectModel.ObservableCollection<AthleteCellViewModel>();

        public AthleteProfileListPageModel()
            : base(null)
        {
            Title = "Athlete Profiles";

            RefreshCommand = new AsyncCommand(() => RefreshAsync());
            CreateProfileCommand = new AsyncCommand(OnCreateProfileCommand);
            ChangeOrganizationCommand = new AsyncCommand(OnChangeOrganizationCommand);
            _searchFilterChanged = new System.Reactive.Subjects.Subject<string>();
            // Search changes are collected into 2-second windows, or emitted early after 100
            // changes. Empty windows are dropped so idle periods cause no refresh, and each
            // non-empty window causes one refresh on the main thread. For example, typing "j",
            // "jo", "joh" within one window gives a single refresh that uses the latest
            // SearchFilter.
            _delaySearchRefresh = _searchFilterChanged
                .Buffer(TimeSpan.FromSeconds(2), 100)
                .Where(a => a.Any())
                .ObserveOn(ThreadHelper.MainThreadContext)
                .Subscribe(OnSearchFilterChanged, e => Log.Error("Subscribe searchFilterChanged", e));

            // A session that already exists at construction is hooked up directly, because
            // SessionChanged is handled only for sessions that replace it later.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;
            if (DefaultServiceLocator.Get<SessionManager>().CurrentSession != null)
                DefaultServiceLocator.Get<SessionManager>().CurrentSession.StateChanged += OnSessionStateChanged;
        }

        public IBaseCommand RefreshCommand { get; private set; }

        public IBaseCommand CreateProfileCommand { get; private set; }

        public IBaseCommand ChangeOrganizationCommand { get; private set; }

        public bool CanChangeOrganization => true;

        public Organization CurrentOrganization
        {
            get { return _currentOrganization; }
            private set { SetProperty(ref _currentOrganization, value); }
        }

        public bool IsEmptyNotificationVisible
        {
            get { return _isEmptyNotificationVisible; }
            set { SetProperty(ref _isEmptyNotificationVisible, value); }
        }

        /// <summary>
        /// Read live from the sync manager; its change notification is raised at the end of each
        /// refresh.
        /// </summary>
        public bool IsSyncUnavailableNotificationVisible => DefaultServiceLocator.Get<IDataSyncManager>().IsSyncUnavailable;

        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                // Only an actual change of value is pushed into the search pipeline, so setting
                // the same text schedules no refresh.
                if (SetProperty(ref _searchFilter, value))
                {
                    _searchFilterChanged.OnNext(_searchFilter);
                }
            }
        }

        public async Task SelectUser(Athlete user)
        {
            // Refused whenever a session exists in any state other than Ready.
            if (IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Change profile", "Cannot change athletes during recording.");
                return;
            }

            // Holding busy state here makes busy-guarded commands such as create and refresh
            // return early while the current athlete is updated and the page pops.
            using (BeginBusy(""))
            {
                await DefaultServiceLocator.Get<AthleteProfileManager>().UpdateCurrent(user);
                await NavigationUtil.PopAsync(this.Navigation);
            }
        }

        private async Task OnCreateProfileCommand()
        {
            // Re-entry is ignored while another operation holds busy state.
            if (this.IsBusy)
            {
                return;
            }

            OrganizationManager orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
            AthleteProfileManager mgr = DefaultServiceLocator.Get<AthleteProfileManager>();
            if (orgMgr.Current == null)
            {
                await UIHelper.ShowProgressErrorAsync("Organization Required", "Select or create an Organization for the athlete.");
                return;
            }

            using (BeginBusy(""))
            {
                if (IsSessionActive)
                {
                    await UIHelper.ShowProgressErrorAsync("Create profile", "Cannot create athletes during recording.");
                    return;
                }

                string name = await UIHelper.ShowInputBoxAsync("Create Athlete", "Enter a name for the athlete.\n Minimum 3 characters", "OK", "Cancel");
                // A cancelled dialog or a name shorter than 3 characters after trimming ends
                // silently; for example "  Al " trims to "Al" (2 characters) and is dropped.
                if (String.IsNullOrEmpty(name) || name.Trim().Length < 3)
                {
                    return;
                }

                try
                {
                    // Checked again because the current organization can change while the input
                    // dialog is open.
                    if (orgMgr.Current != null)
                    {
                        // The athlete is named and saved before SelectUser, so navigation away
                        // happens only after the save completes.
                        Athlete newAthlete = await mgr.CreateAsync(orgMgr.Current);
                        newAthlete.Name = name.Trim();
                        await mgr.SaveAsync(newAthlete);

                        await SelectUser(newAthlete);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("create athlete error", ex);
                    await UIHelper.ShowProgressErrorAsync("Create profile", "Unexpected error occurred, please try again");
                }
            }
        }

        private async Task OnChangeOrganizationCommand()
        {
            if (IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Change organization", "Cannot change organization during a recording.");
                return;
            }

            var np = Application.Current.MainPage as NavigationPage;
            // The organization list is pushed only when the top page of a NavigationPage main page
            // does not restrict navigation, the main page itself does not restrict it, and the
            // organization list is not already on top of this page's stack. This avoids pushing it
            // twice.
            if ((np == null || !(np.Navigation.NavigationStack.LastOrDefault() is IRestrictsPageNavigation)) && !(Application.Current.MainPage is IRestrictsPageNavigation) && !(Navigation.NavigationStack.LastOrDefault() is OrganizationProfileListPage))
            {
                await NavigationUtil.PushAsync(Navigation, new OrganizationProfileListPage());
            }
        }

        private void InvalidateEmpty()
        {
            // For example, when not busy and Items is empty, the notice shows; while loading it
            // stays hidden even though Items was cleared.
            IsEmptyNotificationVisible = !IsBusy && Items.Count == 0;
        }

        public override void OnInvalidateIsBusy()
        {
            base.OnInvalidateIsBusy();

            // Re-evaluated on every busy change, so the empty notice can only appear once loading
            // has ended.
            this.InvalidateEmpty();
        }

        public async Task RefreshAsync(bool reloadUsers = true)
        {
            // A refresh that arrives while busy is dropped, not queued; the filter comparison at
            // the end covers search changes made in the meantime.
            if (IsBusy)
            {
                return;
            }
            
            if (!ThreadHelper.IsOnMainThread)
            {
                // Items and the bound properties are changed below, so the whole refresh is
                // restarted on the main thread.
                await ThreadHelper.RunOnMainThreadAsync(() => RefreshAsync(reloadUsers));
                return;
            }
            
            // This busy scope is disposed either after the organization prompt or at the end of
            // the background work, so busy state lasts through loading.
            var context = BeginBusy("");
            Organization curOrg = this.CurrentOrganization;
            this.CurrentOrganization = _orgManager.Current;
            if (this.CurrentOrganization == null)
            {
                using (context)
                {
                    await OnChangeOrganizationCommand();
                }

                return;
            }

            Items.Clear();
            // A change of organization, or a first load where curOrg is null, forces a full reload
            // and sync.
            if ((curOrg == null || this.CurrentOrganization == null || !curOrg.IdentificationEquals(this.CurrentOrganization)))
            {
                reloadUsers = true;
            }

            // Captured so the background work uses one consistent filter, and compared again
            // afterwards.
            var filter = this.SearchFilter;
            await ThreadHelper.RunOnBackgroundThread(async () =>
            {
                using (context)
                {
                    try
                    {
                        await this.BusyDelay();
                        // A sync runs when it is forced or when nothing is cached; the list is
                        // then always read again from the manager.
                        if (reloadUsers || _items == null || !_items.Any())
                        {
                            await PerformSyncAsync(reloadUsers);
                        }

                        _items = await _athleteMgr.GetAllAsync(this.CurrentOrganization);
                        if (!_items.Any() && DefaultServiceLocator.Get<IDataSyncManager>().Mode == DataSyncMode.Disabled)
                        {
                            // Users are not pulled from cloud when data sync is disabled. Let the user know this is why
                            // they don't see any users.
                            await UIHelper.ShowProgressErrorAsync("Data sync disabled", "Enable data synchronization in the setting tab to load all available athletes.");
                        }

                        // Case-insensitive substring match on Name, sorted by name. For example,
                        // "jo" keeps "John" and "Joanna". An empty filter keeps every athlete,
                        // including unnamed ones, while a non-empty filter drops those whose Name
                        // is null.
                        var found = _items
                            .Where(x => String.IsNullOrEmpty(filter) || (x.Name != null && x.Name.ToLower().Contains(filter.ToLower())))
                            .OrderBy(x => x.Name)
                            .ToList();
                        await ThreadHelper.RunOnMainThreadAsync(async () =>
                        {
                            foreach (var athlete in found)
                            {
                                Items.Add(new AthleteCellViewModel(this, athlete));
                            }
                            
                            // This await is just to allow ObservableCollection to update the bound
                            // ListView before async navigation. Without it the app will sometimes
                            // crash due to an internal inconsistency in async command execution.
                            await NoOp.Task();
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"athlete list page refresh Failed: {ex.Message}", ex);
                        UIHelper.ShowAlertAsync("Refresh Athlete List Failed", "There was a problem attempting to load the athlete list. Please try again.")
                            .Forget();
                    }
                    finally
                    {
                        // Placed in finally so the sync-unavailable banner also updates after a
                        // failed load.
                        this.RaisePropertyChanged(nameof(IsSyncUnavailableNotificationVisible));
                    }
                }
            });

            // If the search text changed while loading, a non-forcing refresh runs again so the
            // list matches what is typed.
            if (filter != SearchFilter)
            {
                RefreshAsync(false).Forget();
            }
        }

        /// <summary>
        /// Failures other than a required login are logged and shown but not rethrown, so
        /// RefreshAsync still reads the locally stored athletes.
        /// </summary>
        private async Task PerformSyncAsync(bool force)
        {
            try
            {
                await _athleteMgr.PerformSyncAsync(null, force, false);
            }
            catch (CloudLoginRequiredException)
            {
                // Exceptions from the login or the forced sync after it are not caught here and
                // reach RefreshAsync's handler.
                await AttemptLoginAsync();
            }
            catch (Exception ex)
            {
                Log.Error($"Data Sync Failed: {ex.Message}", ex);
                UIHelper.ShowAlertAsync("Data Sync Failed", "There was a problem attempting to sync data with Fabrikam Cloud. Check your internet connection and please try again.")
                    .Forget();
            }
        }

        private async Task AttemptLoginAsync()
        {
            // Only the login UI is marshalled to the main thread; the forced sync afterwards
            // continues on the caller's context.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await DefaultServiceLocator.Get<ICloudManager>().LoginAsync(null, false, false);
            });
            await _athleteMgr.PerformSyncAsync(null, true, false);
        }

        private void OnSearchFilterChanged(IList<string> values)
        {
            // The batched values are ignored; RefreshAsync reads the current SearchFilter itself.
            RefreshAsync(false).Forget();
        }
        
        public bool IsSessionActive
        {
            get
            {
                var sessionMgr = DefaultServiceLocator.Get<SessionManager>();
                return sessionMgr != null && sessionMgr.CurrentSession != null && sessionMgr.CurrentSession.State != SessionState.Ready;
            }
        }

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= OnSessionStateChanged;
            }

            if (e.NewSession != null)
            {
                // Removing the handler before adding it keeps a single subscription even if the
                // same session is reported twice.
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }

            // Raised on every session swap, since a new or removed session can change the result
            // without any state event.
            RaisePropertyChanged(nameof(IsSessionActive));
        }

        private void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsSessionActive));
        }
    }
}
