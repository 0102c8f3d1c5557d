/*
 * Lets the user copy or move a session to another organization and athlete. When the page appears,
 * the view model loads organizations. Picking an organization makes it current, syncs athlete
 * profiles in the background and reloads the athlete picker, and the first load of each picker
 * preselects the session's own organization and athlete. OK passes the picker selections to a
 * MoveSessionUseCase, which checks the target, copies the session under the target athlete and,
 * for a move, deletes the source. Cancel, and OK when it does not throw, restore the organization
 * and athlete that were current when the view model was built, then resolve Completed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Data;
using CYMENIA.Util;
using CYMENIA.UI.Controls;
using CYMENIA.Analytics;
using CYMENIA.UI.ViewModels;
using CYMENIA.Services;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;

namespace CYMENIA.UI.Pages.MoveSessionPage
{
    public partial class MoveSessionPage : BasePage
    {
        public MoveSessionPage(MoveSessionPageViewModel viewModel) : base("Move Session")
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var model = BindingContext as MoveSessionPageViewModel;
            if (model != null)
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    await model.LoadOrganizationsAsync();
                }));
            }
        }
    }
    /// <summary>
    /// View model for the move/copy dialog, where Model is the session being moved or copied.
    /// Picking organizations changes the app-wide current organization as a side effect, which is
    /// why the originals are saved and restored.
    /// </summary>
    public class MoveSessionPageViewModel : PageViewModel<Session>
    {
        readonly OrganizationManager _organizationManager;
        readonly AthleteProfileManager _athleteProfileManager;
        readonly SessionManager _sessionManager;
        /// <summary>
        /// Captured in the constructor before any picker change makes another organization or
        /// athlete current, so that OK and Cancel can put them back.
        /// </summary>
        readonly Organization _originalOrganization;
        readonly Athlete _orginalAthlete;
        /// <summary>
        /// Resolved once by OK or Cancel. Completed exposes its task to the code that opened the
        /// dialog.
        /// </summary>
        TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// True until the first LoadAthletesAsync run that reaches its busy block. While it is
        /// true, the pickers preselect the session's own organization and athlete instead of their
        /// first item.
        /// </summary>
        bool _initialLoad;
        readonly PickerViewModel _athletes = new PickerViewModel();
        readonly PickerViewModel _organizations = new PickerViewModel();
        readonly PickerViewModel _moveOptions = new PickerViewModel();

        /// <summary>
        /// Values stored in the MoveOptions picker items. OnOKAsync compares the selection against
        /// MOVE_MODE, so any other value is treated as a copy.
        /// </summary>
        const int MOVE_MODE = 1;
        const int COPY_MODE = 2;

        public MoveSessionPageViewModel(Session model) : base(model)
        {
            _initialLoad = true;
            _organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
            _athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            _sessionManager = DefaultServiceLocator.Get<SessionManager>();
            _originalOrganization = _organizationManager.Current;
            _orginalAthlete = _athleteProfileManager.Current;
            _tcs = new TaskCompletionSource<bool>();

            OKCommand = new AsyncCommand(OnOKAsync);
            CancelCommand = new AsyncCommand(OnCancelAsync);

            MoveOptions.Add("Copy the Session", COPY_MODE, true);
            MoveOptions.Add("Move the Session", MOVE_MODE, false);
            // Athletes depend on the selected organization, so every organization selection change
            // drives an athlete reload.
            Organizations.SelectedItemChanged += OnSelectedOrganizationChanged;
            Athletes.SelectedItemChanged += OnSelectedAthleteChanged;
        }
        /// <summary>
        /// Calls itself again on the main thread so that SelectedOrganization is read there. For a
        /// non-null organization, a background task makes it current and syncs athlete profiles. A
        /// failure in either step is logged and shown as an alert, but it does not stop the athlete
        /// reload. A null selection only clears the athlete picker through LoadAthletesAsync.
        /// </summary>
        void OnSelectedOrganizationChanged(object sender, EventArgs e)
        {
            if (!ThreadHelper.IsOnMainThread)
            {
                ThreadHelper.RunOnMainThread(() => OnSelectedOrganizationChanged(sender, e));
                return;
            }
            var org = SelectedOrganization;
            if (org != null)
            {
                ThreadHelper.Forget(ThreadHelper.RunOnBackgroundThread(async () =>
                {
                    try
                    {
                        await _organizationManager.UpdateCurrent(org);
                        await _athleteProfileManager.PerformSyncAsync(null, true, false);

                    }
                    catch (Exception ex)
                    {
                        Log.Error("athlete list page Data Sync Failed: " + ex.Message, ex);
                        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Sync Failed", $"There was a problem attempting to sync data with Contoso Cloud. Check your internet connection and please try again."));
                    }
                    // Runs after both success and failure. LoadAthletesAsync moves itself back to
                    // the main thread.
                    await LoadAthletesAsync();
                }));
            }
            else
            {
                ThreadHelper.Forget(LoadAthletesAsync());
            }
        }
        void OnSelectedAthleteChanged(object sender, EventArgs e)
        {
            
        }

        public string CurrentSessionName
        {
            get
            {
                // Null when Model is null.
                return Model?.Meta.Name;
            }

        }
        public string CurrentOrganizationName
        {
            get
            {
                return Model?.OrganizationForSession.Name;
            }

        }
        public string CurrentAthleteName
        {
            get
            {
                return Model?.AthleteForSession.NameWeightAndUnits;
            }

        }

        public PickerViewModel Organizations
        {
            get
            {
                return _organizations;
            }
        }
        public PickerViewModel Athletes
        {
            get
            {
                return _athletes;
            }
        }

        public PickerViewModel MoveOptions
        {
            get
            {
                return _moveOptions;
            }
        }

        public IBaseCommand OKCommand { get; }
        public IBaseCommand CancelCommand { get; }

        /// <summary>
        /// Null when nothing is selected or the selected value is not an Organization.
        /// </summary>
        public Organization SelectedOrganization
        {
            get
            {
                var item = _organizations.SelectedItem;
                return item?.Value as Organization;
            }
        }
        public Athlete SelectedAthlete
        {
            get
            {
                var item = _athletes.SelectedItem;
                return item?.Value as Athlete;
            }
        }

        /// <summary>
        /// Does nothing while busy. It clears both pickers, then fills organizations using Name, or
        /// Identification when Name is null. On the first load it selects the session's
        /// organization; otherwise, or when that organization is not in the list, it selects the
        /// first item. An empty list leaves the selection null. Athletes are not loaded here; they
        /// come through OnSelectedOrganizationChanged.
        /// </summary>
        public async Task LoadOrganizationsAsync()
        {
            if (IsBusy)
                return;
            if (!ThreadHelper.IsOnMainThread)
            {
                // Re-runs the whole method on the main thread and returns, so the pickers are only
                // changed there.
                await ThreadHelper.RunOnMainThreadAsync(LoadOrganizationsAsync);
                return;
            }
            _organizations.Clear();
            _athletes.Clear();

            using (BeginBusy("Loading Organizations..."))
            {
                try
                {

                    var organizations = await _organizationManager.GetAllAsync();
                    foreach (var item in organizations)
                        _organizations.Add(item.Name ?? item.Identification, item);
                    if(_initialLoad)
                      _organizations.SetSelectedItemByValue(Model.OrganizationForSession);
                    if (_organizations.SelectedItem == null)
                        _organizations.SelectedItem = _organizations.Items.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Log.Error("Error during load org list.", ex);
                }
            }
        }
        /// <summary>
        /// Clears the athletes first, so a null organization leaves an empty picker. It fills the
        /// picker from the selected organization's athletes and preselects the session's athlete
        /// only on the first load. For example, on first open the session's own athlete is
        /// selected; after the user switches organization, the first athlete in the new list is
        /// selected.
        /// </summary>
        public async Task LoadAthletesAsync()
        {
            if (IsBusy)
                return;
            if (!ThreadHelper.IsOnMainThread)
            {
                await ThreadHelper.RunOnMainThreadAsync(LoadAthletesAsync);
                return;
            }
            _athletes.Clear();
            var org = SelectedOrganization;
            if (org == null)
                return;
            using (BeginBusy("Loading Athletes..."))
            {
                try
                {
                    var athletes = await _athleteProfileManager.GetAllAsync(org);
                    foreach (var item in athletes)
                        _athletes.Add(item.NameWeightAndUnits?? item.Identification, item);
                    if (_initialLoad)
                        _athletes.SetSelectedItemByValue(Model.AthleteForSession);
                    if (_athletes.SelectedItem == null)
                        _athletes.SelectedItem = _athletes.Items.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Log.Error("Error during load athlete list.", ex);
                }
            }
            // Reached even after a failed load, so later organization changes default to the first
            // athlete. An early return for busy or a null organization keeps the flag set.
            _initialLoad = false;

        }

        /// <summary>
        /// Treats "no option selected" as a move. The use case receives whatever the pickers hold,
        /// which may be null, and reports a refusal through ErrorTitle and ErrorDetail. After
        /// success or refusal, the current session is refreshed and the original organization and
        /// athlete are restored. The finally block always resolves Completed and pops the modal,
        /// even after an exception, in which case the restore steps are skipped.
        /// </summary>
        async Task OnOKAsync()
        {
        
            if (IsBusy)
                return;

            var moveOps = MoveOptions.GetSelectedItemValueOrDefault(MOVE_MODE);
            // For example, COPY_MODE (2) gives the busy text "Copying Session..." and the alert
            // "Copying Complete".
            var operationName = moveOps == MOVE_MODE ? "Moving" : "Copying";

            using (BeginBusy($"{operationName} Session..."))
            {
                var operation = new MoveSessionUseCase(Model, SelectedOrganization, SelectedAthlete, moveOps == MOVE_MODE);
                bool success = false;
                try
                {
                    success = await operation.Perform();

                    if (!success)
                        await UIHelper.ShowAlertAsync(operation.ErrorTitle, operation.ErrorDetail);
                    else
                    {
                        DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>().TrackMoveSession();
                        await UIHelper.ShowAlertAsync($"{operationName} Complete", $"Change your current organization and or athlete to view the session.");
                    }
                    // Undoes the UpdateCurrent calls made while the user browsed organizations, so
                    // the app returns to the context it had before the dialog opened.
                    await _sessionManager.UpdateCurrent();
                    await _organizationManager.UpdateCurrent(_originalOrganization);
                    await _athleteProfileManager.UpdateCurrent(_orginalAthlete);
                }
                catch (Exception ex)
                {
                    Log.Error("Error during load athlete list.", ex);
                }
                finally
                {
                    // TrySetResult does not throw if the task has already been resolved.
                    _tcs.TrySetResult(success);
                    await NavigationUtil.PopModalAsync(Navigation);
                }
            }
        }

        /// <summary>
        /// Always restores the original organization and athlete. It resolves Completed and closes
        /// the page only when not busy, so cancelling during a load or a move leaves the page open.
        /// </summary>
        async Task OnCancelAsync()
        {
            await _organizationManager.UpdateCurrent(_originalOrganization);
            await _athleteProfileManager.UpdateCurrent(_orginalAthlete);
            if (!IsBusy)
            {
                _tcs.TrySetResult(false);
                await NavigationUtil.PopModalAsync(Navigation);
            }
        }

        /// <summary>
        /// Gives true only after a successful copy or move. It gives false after cancel, a refusal
        /// or an exception.
        /// </summary>
        public Task<bool> Completed { get { return _tcs.Task; } }
    }

    /// <summary>
    /// Checks and performs one copy or move of a session. Any outcome other than success leaves a
    /// title and detail in ErrorTitle and ErrorDetail for the caller to show.
    /// </summary>
    public class MoveSessionUseCase
    {
        readonly Session _source;
        readonly Organization _targetOrganization;
        readonly Athlete _targetAthlete;
        readonly bool _moveOperation;


        string _errorTitle;
        string _errorDetails;

        public MoveSessionUseCase(Session source, Organization targetOrganization, Athlete targetAthlete, bool moveOperation)
        {
            _source = source;
            _targetOrganization = targetOrganization;
            _targetAthlete = targetAthlete;
            _moveOperation = moveOperation;
        }

        public string ErrorTitle
        {
            get
            {
                return _errorTitle;
            }
        }
        public string ErrorDetail
        {
            get
            {
                return _errorDetails;
            }
        }
        void onError(string title, string detail)
        {
            _errorTitle = title;
            _errorDetails = detail;
        }

        /// <summary>
        /// Checks run in this order: no session is currently active, a target organization is set,
        /// a target athlete is set, and the target differs from the origin in at least one of the
        /// two. For example, the same organization with a different athlete passes. A copy gets "
        /// (copy)" appended to its name, and a move keeps the name. A move deletes the source only
        /// after the copy returned non-null, so a failed copy leaves the source in place.
        /// </summary>
        public async Task<bool> Perform()
        {
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();
            var organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
            bool success = false;
            var isMove = _moveOperation;
            try
            {
                var originOrg = _source.OrganizationForSession;
                var originAthlete = _source.AthleteForSession;
                if (sessionManager.HasCurrentSession)
                {
                    onError("Active Session", "Cannot complete operation while there is an active session");
                    return false;

                }
                if (_targetOrganization == null)
                {
                    onError("No Organization", "Select Organization as the target for the session");
                    return false;
                }
                if (_targetAthlete == null)
                {
                    onError("No Athlete", "Select Athlete as the target for the session");
                    return false;
                }

                // Refused only when both the organization and the athlete match the origin.
                if (originOrg.IdentificationEquals(_targetOrganization) && originAthlete.IdentificationEquals(_targetAthlete))
                {
                    onError("No Change", "Select a different Organization or Athlete as the target for the session");
                    return false;

                }
                var name = _source.Meta.Name;
                if (!_moveOperation)
                    name = name + " (copy)";
                // Within this method, only the target athlete goes to CopyAsync. The target
                // organization is used just for the checks above.
                var newSessions = await sessionManager.CopyAsync(_source.Model, _targetAthlete, name);
                success = (newSessions != null);
                await Task.Delay(250);
                if (success)
                {
                    if (isMove)
                        await sessionManager.DeleteAsync(_source.Model);
                }
                else
                {
                    onError("Failed", "Unexpected error occurred, Please try again.");
                }
            }
            catch (Exception ex)
            {
                // An exception returns false with a generic error title and detail.
                Log.Error("Error during load athlete list.", ex);
                success = false;
                onError("Failed", "Unexpected error occurred, Please try again.");
            }

            return success;
        }

    }
}
