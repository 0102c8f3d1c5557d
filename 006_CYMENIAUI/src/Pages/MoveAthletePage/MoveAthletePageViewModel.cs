/*
 * A modal page view model that lets the user pick a target organization and a copy-or-move option
 * for one athlete, runs MoveAthleteUseCase, then closes itself. LoadOrganizationsAsync fills the
 * organization picker on the main thread, and each selection change switches the current
 * organization and syncs athlete profiles in the background. OKCommand asks for confirmation on a
 * move, runs the operation inside a busy scope while receiving progress through the
 * IProgressCallback members, and then clears the current athlete. Completed finishes with the
 * outcome when the page is popped, either after OK or after Cancel while nothing is running.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.MoveAthletePage
{
    public class MoveAthletePageViewModel : PageViewModel<Athlete>, IProgressCallback
    {
        private readonly PickerViewModel _organizations = new PickerViewModel();
		private readonly PickerViewModel _moveOptions = new PickerViewModel();

        private readonly OrganizationManager _organizationManager;
        private readonly AthleteProfileManager _athleteProfileManager;

        /// <summary>
        /// Loaded lazily on the first LoadOrganizationsAsync and reused afterwards;
        /// CurrentOrganizationName reads it.
        /// </summary>
        private Organization _originalOrganization;
        /// <summary>
        /// Completed once by ClosePage; TrySetResult makes any later close a no-op instead of
        /// throwing.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Replaced at the start of each OK run; Cancel signals the current instance and
        /// OnCheckIfCancelled reads it.
        /// </summary>
        private CancellationTokenSource _cancelToken;
        /// <summary>
        /// While true, each load preselects the organization the athlete currently belongs to.
        /// </summary>
        private bool _initialLoad;

        /// <summary>
        /// Values stored in the MoveOptions picker and compared in OnOKAsync.
        /// </summary>
        private const int MOVE_MODE = 1;
        private const int COPY_MODE = 2;

        public MoveAthletePageViewModel(Athlete model) : base(model)
        {
            _initialLoad = true;
            _organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
            _athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();

            _tcs = new TaskCompletionSource<bool>();
            _cancelToken = new CancellationTokenSource();
            OKCommand = new AsyncCommand(OnOKAsync);
            CancelCommand = new AsyncCommand(OnCancelAsync);
            MoveOptions.Add("Copy the Athlete, and related sessions", COPY_MODE, true);
            MoveOptions.Add("Move the Athlete, and related sessions", MOVE_MODE, false);

            Organizations.SelectedItemChanged += OnSelectedOrganizationChanged;
        }

        /// <summary>
        /// Switches the current organization to the chosen one and syncs athlete profiles, without
        /// waiting; errors are logged and shown as an alert rather than propagated.
        /// </summary>
        private void OnSelectedOrganizationChanged(object sender, EventArgs e)
        {
            Organization org = this.SelectedOrganization;
            if (org == null)
            {
                return;
            }

            // Forget lets the handler return at once; the try/catch inside keeps sync failures
            // from escaping the background task.
            ThreadHelper.Forget(ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    await _organizationManager.UpdateCurrent(org);
                    await _athleteProfileManager.PerformSyncAsync(null, true);
                }
                catch (Exception ex)
                {
                    Log.Error("athlete list page Data Sync Failed: " + ex.Message, ex);
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Sync Failed", "There was a problem attempting to sync data with Northwind Online. Check your internet connection and please try again.", "OK"));
                }
            }));
        }

        public string CurrentAthleteName
        {
            get { return this.Model?.Name; }
        }

        public string CurrentOrganizationName
        {
            get { return _originalOrganization?.Name; }
        }

        public PickerViewModel Organizations
        {
            get { return _organizations; }
        }

		public PickerViewModel MoveOptions
        {
            get { return _moveOptions; }
        }

        public IBaseCommand OKCommand { get; }

        public IBaseCommand CancelCommand { get; }

        public Organization SelectedOrganization
        {
            get { return _organizations.SelectedItem?.Value as Organization; }
        }

        public Task<bool> Completed
        {
            get { return _tcs.Task; }
        }

        public async Task LoadOrganizationsAsync()
        {
            // Skips a reload while an operation or another load holds the busy scope.
            if (this.IsBusy)
            {
                return;
            }

            // Re-runs itself on the main thread so picker changes and the busy scope happen there;
            // this call then returns without doing the work twice.
            if (!ThreadHelper.IsOnMainThread)
            {
                await ThreadHelper.RunOnMainThreadAsync(this.LoadOrganizationsAsync);
                return;
            }

            using (this.BeginBusy("Loading Organizations..."))
            {
                try
                {
                    // Clearing first keeps repeated loads from duplicating entries.
                    _organizations.Clear();
                    if (_originalOrganization == null)
                    {
                        _originalOrganization = await _organizationManager.LoadAsync(Model.OrganizationIdentifier);
                        this.RaisePropertyChanged("CurrentOrganizationName");
                    }

               foreach (Organization athlete in await _organizationManager.GetAllAsync())
                    {
                        // The label falls back to Identification when the organization has no
                        // Name.
                        _organizations.Add(athlete.Name ?? athlete.Identification, athlete, false);
                    }

                    if(_initialLoad)
                    {
                        _organizations.SetSelectedItemByValue(_originalOrganization);
                    }

                    // Keeps the preselected item; if none was selected, takes the first
                    // organization, and stays null when the list is empty.
                    _organizations.SelectedItem = _organizations.SelectedItem ?? _organizations.Items.FirstOrDefault();
                }
                catch (Exception e)
                {
                    // Errors are only logged, so the picker may be left partly filled.
                    Log.Error("Error during load org list.", e);
                }
            }
        }

        private async Task OnOKAsync()
        {
            // OK does nothing while busy or without both an athlete and a target organization.
            if (this.IsBusy || this.Model == null || this.SelectedOrganization == null)
            {
                return;
            }

			// With no option selected, the fallback is MOVE_MODE, so the operation is treated as a
			// move.
			var isMoveOperation = MoveOptions.GetSelectedItemValueOrDefault(MOVE_MODE) == MOVE_MODE;
			var operationName = isMoveOperation ? "Moving" : "Copying";

            // Only a move asks first, because a successful move deletes the source athlete and its
            // sessions.
            if (isMoveOperation)
            {
                var result = await UIHelper.ShowAlertAsync("Confirm", $"The athlete '{Model.Name}' and all sessions will be moved to organization '{SelectedOrganization.Name}'", "Yes", "No");
                if (result != "Yes")
                {
                    return;
                }
            }

            using (this.BeginBusy($"{operationName} Athlete..."))
            {
                // A fresh token per run keeps an earlier Cancel from cancelling this one
                // immediately.
                _cancelToken = new CancellationTokenSource();
                MoveAthleteUseCase operation = new MoveAthleteUseCase(this.Model, this.SelectedOrganization, isMoveOperation);
                bool success = false;
                try
                {
                    // Passes this page as the progress callback, so OnUpdateProgress updates the
                    // busy text during the run.
                    success = await operation.Perform(this, _cancelToken.Token);

                    if(success)
                    {
                        DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>().TrackMoveAthlete();
                        await UIHelper.ShowAlertAsync($"{operationName} Complete", "Change your current organization and select the new athlete.");
                    }
                    else
                    {
                        // On failure the alert shows the title and detail the use case recorded.
                        await UIHelper.ShowAlertAsync(operation.ErrorTitle, operation.ErrorDetail);
                    }
                   
                    // this will force a refresh of the athlete list
                    await _athleteProfileManager.UpdateCurrent(null);
                }
                catch (Exception e)
                {
                    // An exception is logged and success stays false; the page still closes below.
                    Log.Error($"Error during load {operationName} athlete.", e);
                }

                // Closes whatever the outcome, resolving Completed with success.
                await ClosePage(success);
            }
        }

        private async Task OnCancelAsync()
        {
            // Always signals the token; if an operation is running it stops and OnOKAsync closes
            // the page, otherwise the page closes here.
            _cancelToken.Cancel();

            if(!IsBusy)
            {
                await ClosePage(false);
            }
        }

        private async Task ClosePage(bool success)
        {
            _tcs.TrySetResult(success);
            await NavigationUtil.PopModalAsync(this.Navigation);
        }


        public void OnUpdateProgress(string details, float progressPercentage)
        {
            // Updates are shown only inside a busy scope, and a null message becomes empty text.
            if (IsBusy)
            {
                BusyDetails = details ?? "";
            }
        }

        public void OnUpdateError(string details)
        {
            // this intentionally left blank
        }

        public bool OnCheckIfCancelled()
        {
            // Handles a null token by reporting not cancelled.
            return _cancelToken != null && _cancelToken.IsCancellationRequested;
        }
    }
}
