using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Message;
using CYMENIA.UI.Pages;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Tabs.Record.ViewModels
{
    /// <summary>
    /// Provides editing/accessor information/commands for display and editing of an existing <see cref="Session"/>.
    /// </summary>
    public class FinishSessionViewModel : PageViewModel<Session>
    {
        #region Construction/Disposal

        private string _sessionIdentifier;
        private string _sessionName;

        /// <summary>
        /// Constructs a new FinishSessionViewModel object.
        /// </summary>
        public FinishSessionViewModel(string sessionIdentifier) : base(null)
        {
            _sessionIdentifier = sessionIdentifier;
            // Save stays disabled while there is no model, the model's data is empty, or work is
            // in progress. Both commands re-check these conditions only when UpdateButtonState
            // runs.
            SaveCommand = new AsyncCommand(SaveAsync, x => !IsEmpty && !IsBusy);
            DeleteCommand = new AsyncCommand(DeleteAsync, x => !IsBusy);
            ClearNameCommand = new BaseCommand(OnClearName);
        }

        #endregion

        #region Non-Model State Properites

        /// <summary>
        /// Gets the SaveCommand used to save changes to this model.
        /// </summary>
        public IBaseCommand SaveCommand { get; }

        /// <summary>
        /// Gets the DeleteCommand used to delete the selected session.
        /// </summary>
        public IBaseCommand DeleteCommand { get; }

        /// <summary>
        /// Gets the ClearNameCommand command used to clear the session name.
        /// </summary>
        public IBaseCommand ClearNameCommand { get; }

        /// <summary>
        /// Gets whether the session is empty or not (used with save button state binding).
        /// </summary>
        private bool IsEmpty => Model == null || Model.Data.IsEmpty;
        #endregion

        #region Model Accessors

        /// <summary>
        /// Gets the session name.
        /// </summary>
        public string SessionName
        {
            get => _sessionName;
            set => SetProperty(ref _sessionName, value);
        }

        /// <summary>
        /// Gets the maximum length for a session name.
        /// </summary>
        public int SessionNameMaxLength => 128;

        /// <summary>
        /// Gets the session name placeholder text.
        /// </summary>
        public string SessionNamePlaceholder => Model != null && IsDefaultSessionName ? Model.Name : "Enter name";

        /// <summary>
        /// Gets whether he session name is default or not.
        /// </summary>
        public bool IsDefaultSessionName => (Model?.Name ?? "").StartsWith("Recording #");


        #endregion

        #region Protected Methods/Events

        /// <summary>
        /// Called when the Model property value changes.
        /// </summary>
        /// <param name="newModel">The new Model instance.</param>
        /// <param name="oldModel">The old Model instance.</param>
        /// <remarks>If overriding this, make sure to call base via 'base.OnModelChanged(newModel, oldModel)'!</remarks>
        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Real implementation in derived classes.")]
        protected override void OnModelChanged(Session newModel, Session oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            // A name that starts with "Recording #" is left out of the editable field, so it shows
            // only as the placeholder. Saving with a blank field then asks the manager for a fresh
            // default name instead of keeping this one.
            if(newModel != null)
                SessionName = IsDefaultSessionName ? null : newModel.Name;

            // These two properties are computed from Model and have no setters, so their change
            // must be raised here by hand.
            RaisePropertyChanged("SessionNamePlaceholder");
            RaisePropertyChanged("IsDefaultSessionName");
        }
        #endregion

        #region Private Methods/Events

        /// <summary>
        /// Updates all button IsEnabled states based on :IsBusy/IsEmpty respective states.
        /// </summary>
        private void UpdateButtonState()
        {
            // CanExecute changes are raised on the main thread because SaveAsync also calls this
            // from its background work.
            ThreadHelper.RunOnMainThread((Action)(()=>
            {
                SaveCommand.ChangeCanExecute();
                DeleteCommand.ChangeCanExecute();
            }));
        }

        /// <summary>
        /// Loads the current session asynchronously.
        /// </summary>
        public async Task ReLoadSessionAsync()
        {
            // A reload requested while another operation is busy returns without loading anything.
            if (IsBusy)
                return;

            // Set is busy status.
            IsBusy = true;
            UpdateButtonState();

            // Reload session data from DB
            try
            {
                // Get managers
                SessionManager mgr = DefaultServiceLocator.Get<SessionManager>();
                AthleteProfileManager a = DefaultServiceLocator.Get<AthleteProfileManager>();
                Athlete athlete = a.Current;
                // A sync failure other than a login requirement only shows an alert, and the
                // session still loads below. The retry after login is not caught here. If it
                // throws, the load is skipped and the exception leaves after the finally block
                // clears IsBusy.
                try
                {
                    // Attempt to perform sync
                    await mgr.PerformSyncAsync(false, false);
                }
                catch (CloudLoginRequiredException)
                {
                    // Attempt login
                    await AttemptLoginAsync();

                    // Retry
                    await mgr.PerformSyncAsync(false, false);
                }
                catch (Exception)
                {
                    // Failed to sync data
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Sync Failed",
                                    "There was a problem attempting to sync data with Skyline Cloud. Please try again.",
                                    "OK"));
                }

                // Load session data for athlete
                Session model = await mgr.LoadAsync(athlete, _sessionIdentifier);

                // Set to model
                Model = model;
            }
            finally
            {
                // Cleanup
                IsBusy = false;
                UpdateButtonState();
            }
        }

        /// <summary>
        /// Prompts the user and attempts login if the user agrees.
        /// </summary>
        private async Task AttemptLoginAsync()
        {
            // The login is run on the main thread.
            await ThreadHelper.RunOnMainThreadAsync(async() => await DefaultServiceLocator.Get<ICloudManager>().LoginAsync(false), true);
        }

        /// <summary>
        /// Called when the ClearNameCommand is executed.
        /// </summary>
        private void OnClearName()
        {
            SessionName = null;
        }

        /// <summary>
        /// Saves and completes the current session.
        /// </summary>
        private async Task SaveAsync()
        {
            // Model is captured once, so the background work below keeps using this session even
            // if Model changes in the meantime.
            Session model = Model;
            if (model == null)
                return;

            if (IsBusy)
                return;

            IsBusy = true;
            UpdateButtonState();

            // The save is started on a background thread and not awaited, so this method returns
            // at once. IsBusy stays true until the background finally block runs.
            ThreadHelper.Forget(ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    // Save to database
                    string name = (SessionName ?? "").Trim();
                    SessionManager sessionManager = DefaultServiceLocator.Get<SessionManager>();
                    // Empty or whitespace-only input falls back to the manager's default name. A
                    // null result from that call becomes an empty string below.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        // Use default name instead
                        string defaultName =
                            await sessionManager.GetDefaultSessionNameAsync(
                                DefaultServiceLocator.Get<AthleteProfileManager>().Current, string.Empty, 0);
                        name = defaultName;
                    }

                    // Set to model
                    model.Name = name ?? string.Empty;
                    // The session is completed before it is written, so the stored record is the
                    // completed session.
                    await model.CompleteSessionAsync();

                    // Save to database
                    if (await sessionManager.SaveAsync(model, false))
                    {
                        // Ensure UI update
                        await ThreadHelper.RunOnMainThreadAsync(async () =>
                        {
                            // Nullify session
                            SetSessionToNull();

                            // Show success message
                            await UIHelper.ShowAlertAsync("Saved", "Session saved successfully", "OK");

                            // Pop to root
                            await Navigation.PopToRootAsync();

                            // Show record tab
                            MessageHelper.Send(new ShowRecordTabEvent(0));

                            // Show the sessions tab
                            await ((RootPage.RootPage) Application.Current.MainPage).ShowSessionsTabAsync();
                        }, true);
                    }

                    // Cleanup
                    sessionManager = null;
                }
                finally
                {
                    // Cleanup
                    IsBusy = false;
                    UpdateButtonState();
                }
            }));
        }

        /// <summary>
        /// Deletes the current session after confirmation.
        /// </summary>
        private async Task DeleteAsync()
        {
            if (Model == null)
                return;

            // Confirm deletion
            if (!await ConfirmDelete())
                return;

            // The confirmation comes before this check. A prompt accepted while another operation
            // is running returns here without deleting.
            if (IsBusy)
                return;

            // Set is busy status.
            IsBusy = true;
            UpdateButtonState();

            try
            {
                // Save to database
                SessionManager mgr = VO2Application.Current.SessionManager;
                Session data = Model;
                // The session is saved before it is deleted. If the save reports failure, nothing
                // is deleted and the page stays open.
                if (await mgr.SaveAsync(data, false))
                {
                    await mgr.DeleteAsync(data);

                    // Ensure UI update
                    ThreadHelper.RunOnMainThread(()=>
                    {
                        // Nullify session
                        SetSessionToNull();

                        // Pop to root
                        ThreadHelper.Forget(Navigation.PopToRootAsync());

                        // Show record tab
                        MessageHelper.Send(new ShowRecordTabEvent(0));
                    });
                }
            }
            finally
            {
                // Cleanup
                IsBusy = false;
                UpdateButtonState();
            }
        }

        /// <summary>
        /// Shows a confirmation prompt to confirm deleting of the current session.
        /// </summary>
        /// <returns>True if the user confirmed.</returns>
        private async Task<bool> ConfirmDelete()
        {
            const string title = "Delete";
            const string cancel = "Cancel";
            // Model is dereferenced without a null check, so callers must make sure it is set, as
            // DeleteAsync does.
            string message = $"Are you sure you want to delete '{Model.Name}'?";
            return await UIHelper.ShowAlertAsync("Delete Recording", message, null, title, cancel, true) == title;
        }

        /// <summary>
        /// Shows a confirmation prompt to confirm finishing of the current session.
        /// </summary>
        /// <returns>True if the user confirmed.</returns>
        private async Task<bool> ConfirmFinish()
        {
            const string title = "Save and Finish";
            const string cancel = "Cancel";
            string message = $"Are you sure you want save and finish '{Model.Name}'?";
            return await UIHelper.ShowAlertAsync("Finish Recording", message, null, title, cancel, true) == title;
        }

        /// <summary>
        /// Called to workaround iOS crash bug where FinishWizardPage appears multiple times on screen.
        /// </summary>
        private void SetSessionToNull()
        {
            SessionManager sessionManager = DefaultServiceLocator.Get<SessionManager>();
            // The check reads CurrentSession on the calling thread, while the assignment is
            // marshalled to the main thread.
            if (sessionManager.CurrentSession != null)
            {
                ThreadHelper.RunOnMainThread(() => sessionManager.CurrentSession = null);
            }
        }

        /// <summary>
        /// Called by the control host when the containing BasePage::OnDisappearing method is called.
        /// </summary>
        public override void PageDisappearing()
        {
            base.PageDisappearing();
            // The view model disposes itself whenever its page disappears, so it must not be used
            // again after the page is hidden.
            Dispose();
        }

        #endregion
    }
}
