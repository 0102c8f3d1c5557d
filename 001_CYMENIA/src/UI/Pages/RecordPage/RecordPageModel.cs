/*
 * Drives the workout recording screen around the session manager's current session. When that
 * session changes, the page moves its state and step event handlers to the new one and rebuilds
 * the four session buttons (Previous, Next, Pause, Finish). Next goes to RecordAsync, which does
 * one of two things: it creates a session through a modal protocol picker, or it moves an existing
 * session through start, step advance or continue, depending on its state. Each time a session
 * enters Recording, two device timers poll elapsed time and session data. Losing every connected
 * device pauses a recording, and the _autoPaused flag lets a later reconnection resume it.
 */
using CYMENIA.Audio;
using System;
using System.Linq;
using CYMENIA.Cloud;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data.Properties;
using CYMENIA.Log;
using CYMENIA.Netfxhelpers;
using CYMENIA.Util;
using CYMENIA.Threading;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Common;
using CYMENIA.Data.Model;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.BaseTypes;
using CYMENIA.UI.Pages.RecordPage.Summary;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.Protocols;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using CYMENIA.UI.ViewModels;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using CYMENIA.UI.Message;
using CYMENIA.UI.Controls.Carousel;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage
{
    /// <summary>
    /// View model whose Model is the current Session; base(null) starts it with no session until
    /// SessionChanged assigns one.
    /// </summary>
    public class RecordPageModel : PageViewModel<Session>
    {
        /// <summary>
        /// Carousel page indices: the devices page comes first, so RecordAsync can move from it to
        /// the first data page once a session exists.
        /// </summary>
        public const int DEVICES_PAGE_INDEX = 0;
        public const int FIRST_DATABOARD_PAGE_INDEX = 1;

        private readonly DeviceCentral _deviceCentral;

        /// <summary>
        /// Created and loaded lazily by SetupStepChangeAudio on the first sound alert, then reused
        /// for every later step change.
        /// </summary>
        private ISimpleAudioPlayer _stepChangedAudio;

        /// <summary>
        /// Set only when ConnectedDeviceChange pauses a recording because no devices remain; it
        /// decides whether a later reconnection resumes recording.
        /// </summary>
        private bool _autoPaused;
        /// <summary>
        /// Both timers are created by StartTimers and replaced there once disposed, e.g. when
        /// background mode changes.
        /// </summary>
        private DeviceTimer _elapsedTimer;
        private DeviceTimer _dataTimer;
        private Athlete _currentAthlete;
        private CarouselLayoutView _selectedView;
        private int _selectedCarouselIndex;

        public RecordPageModel() : base(null)
        {
            this.Title = "Record";

            _autoPaused = false;

            _deviceCentral = VO2Application.Current.DeviceCentral;

            _deviceCentral.ConnectedDevicesChanged += ConnectedDeviceChange;

            SessionManager sessionManager = VO2Application.Current.SessionManager;
            sessionManager.SessionChanged -= SessionChanged;
            sessionManager.SessionChanged += SessionChanged;

            // Every athlete profile switch refreshes CurrentAthlete for bindings.
            DefaultServiceLocator.Get<AthleteProfileManager>().CurrentChanged += (sender, e) =>
                {
                    UpdateCurrentAthlete();
                };

            // Previous needs a session whose protocol can step back; with no session it is
            // disabled.
            PreviousCommand = new SessionCommandViewModel("Previous",
                    new AsyncCommand(
                        () => OnPreviousCommand(),
                        _ => Model != null && Model.CanProtocolSkipToPrevious));

            // Next stays enabled with no session, so the "Setup" label can open the protocol
            // picker; while Recording it depends on whether the protocol can skip forward.
            NextCommand = new SessionCommandViewModel("Next",
                new AsyncCommand(() => OnNextCommand(),
                _ => Model == null ||
                    Model.State == SessionState.Complete ||
                    Model.State == SessionState.Ready ||
                    Model.State == SessionState.Paused ||
                    Model.CanProtocolSkipToNext));

            // Pause is only possible while Recording and Finish only while Paused, so a session
            // must be paused before it can be finished.
            PauseCommand = new SessionCommandViewModel("Pause",
                new AsyncCommand(() => OnPauseCommand(), _ => Model?.State == SessionState.Recording));

            FinishCommand = new SessionCommandViewModel("Finish",
                new AsyncCommand(() => OnFinishCommand(), _ => Model?.State == SessionState.Paused));

            SelectedCarouselIndex = DEVICES_PAGE_INDEX;

            // Other parts of the app can switch the visible carousel page through this message;
            // the change is marshalled to the main thread because it drives bound UI.
            _ = MessageHelper.Subscribe<ShowRecordTabEvent>(this, (sender, message) =>
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    SelectedCarouselIndex = message.CarouselIndex;

                    await Task.FromResult(true);
                }));
            });

            // Acts like a press of Next; Execute does not await the command, so the button refresh
            // here runs before RecordAsync finishes, and RecordAsync refreshes again at its end.
            _ = MessageHelper.Subscribe<StartWorkoutEvent>(this, (sender, message) =>
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    NextCommand.Command.Execute(null);
                    UpdateCommandButtons();

                    await Task.FromResult(true);
                }));
            });

            _ = MessageHelper.Subscribe<FinishWorkoutEvent>(this, (sender, message) =>
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    FinishCommand.Command.Execute(null);
                    UpdateCommandButtons();

                    PerformStepChangeAlert();

                    await Task.FromResult(true);
                }));
            });

            // Entering or leaving background mode while recording disposes both timers;
            // StartTimers then builds new ones with the frequency for the current background mode.
            _ = MessageHelper.Subscribe<BackgroundModeMessage>(this, (sender, message) =>
            {
                if (Model?.State == SessionState.Recording)
                {
                    _elapsedTimer?.Dispose();
                    _dataTimer?.Dispose();
                    StartTimers();
                }
            });

            // Syncs initial state: a null old session means SessionChanged only attaches handlers
            // to whatever session is already current.
            UpdateCurrentAthlete();
            SessionChanged(this, new SessionChangedEventArgs(sessionManager.CurrentSession, null));
        }

        public Athlete CurrentAthlete
        {
            get => _currentAthlete;
            private set => this.SetProperty(ref _currentAthlete, value);
        }

        public CarouselLayoutView SelectedView
        {
            get => _selectedView;
            set => this.SetProperty(ref _selectedView, value);
        }

        public int SelectedCarouselIndex
        {
            get => _selectedCarouselIndex;
            set => this.SetProperty(ref _selectedCarouselIndex, value);
        }

        /// <summary>
        /// The page is pushed on the main thread without being awaited, so IsActionBusy is true
        /// only while the push is queued, not during navigation.
        /// </summary>
        private async Task FinishAsync()
        {
            var session = this.Model;
            if (session != null)
            {
                this.IsActionBusy = true;
                try
                {
                    Device.BeginInvokeOnMainThread(() => Navigation.PushAsync(new FinishSessionPage(session.Identification)));
                }
                finally
                {
                    this.IsActionBusy = false;
                }
            }

            // Completed task that keeps the method awaitable for OnFinishCommand.
            await Task.FromResult(true);
        }

        private bool _actionBusy;

        /// <summary>
        /// Set true during start, pause, continue and finish so bindings can reflect an action in
        /// progress.
        /// </summary>
        public bool IsActionBusy
        {
            get => _actionBusy;
            set => this.SetProperty(ref _actionBusy, value);
        }

        private void UpdateCurrentAthlete()
        {
            var profileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            // Clearing first turns the next assignment into a change even when the same athlete
            // instance is still current, so bindings refresh.
            this.CurrentAthlete = null;
            this.CurrentAthlete = profileManager.Current;
        }

        /// <summary>
        /// Entry point for the Next button. Preconditions: an athlete is selected and at least one
        /// device is connected. With no session it creates one. Otherwise it follows the session
        /// state: Ready starts recording, Paused continues, and Recording pauses, moves to the next
        /// protocol step and continues. Any other state, such as Complete, only refreshes the
        /// buttons.
        /// </summary>
        public async Task RecordAsync()
        {
            var profileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            var athlete = profileManager.Current;

            // Without an athlete, the user is alerted and no session is created.
            if (athlete == null)
            {
                _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Athlete Required",
                    "Please select or create an athlete", null, "OK"));
                return;
            }

            if (!VO2Application.Current.DeviceCentral.HasConnectedDevices)
            {
                _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Connected Devices Not Found",
                    "Please connect a device prior to starting a workout"));
                this.SelectedCarouselIndex = DEVICES_PAGE_INDEX;
                UpdateCommandButtons();
                return;
            }

            // A new session is created if either this page or the session manager has none.
            if (Model == null || VO2Application.Current.SessionManager.CurrentSession == null)
            {
                IProtocolPlan selectedProtocolPlan = null;

                var page = new StartRecordingPage();
                await UIHelper.Navigation.PushModalAsync(page);

                // A false result means the picker was cancelled; the method then returns before
                // the final button refresh.
                var result = await page.CompleteTask;
                if (result)
                    selectedProtocolPlan = page.Model.SelectedProtocolPlan;
                else
                    return;

                // A null plan still creates a session; it is just not remembered as the athlete's
                // last used plan.
                if (selectedProtocolPlan != null)
                {
                    ConfigurationManager.Current?.AddLastUsedProtocolPlan(selectedProtocolPlan, athlete);
                    _ = ThreadHelper.Forget(ConfigurationManager.SaveAsync());
                }

                Model = await VO2Application.Current.SessionManager.CreateNewSessionAsync(athlete, selectedProtocolPlan);

                // Only moves off the devices page; a data page the user already chose is kept.
                if (this.SelectedCarouselIndex == DEVICES_PAGE_INDEX)
                    this.SelectedCarouselIndex = FIRST_DATABOARD_PAGE_INDEX;
            }
            else
            {
                switch (Model.State)
                {
                    case SessionState.Ready:
                        await StartRecordingAsync();
                        break;
                    // Without a protocol plan, Next while Recording leaves the session paused,
                    // because only the plan branch continues it.
                    case SessionState.Recording:
                        await PauseRecordingAsync();
                        UpdateCommandButtons();
                        if (Model != null && Model.HasProtocolPlan)
                        {
                            await Model.ProtocolGotoNextAsync();
                            await ContinueRecordingAsync();
                        }
                        break;
                    case SessionState.Paused:
                        await ContinueRecordingAsync();
                        break;
                }
            }
            UpdateCommandButtons();
        }

        private SessionManager GetSessionManager() => VO2Application.Current.SessionManager;

        /// <summary>
        /// Steps back by pausing, moving the protocol to the previous step and continuing,
        /// mirroring the Recording branch of RecordAsync.
        /// </summary>
        private async Task OnPreviousCommand()
        {
            if (Model == null)
                return;
            await PauseRecordingAsync();
            UpdateCommandButtons();

            await Model.ProtocolGotoPreviousAsync();
            await ContinueRecordingAsync();
        }

        private async Task OnNextCommand()
        {
            await RecordAsync();
        }

        private async Task OnPauseCommand()
        {
            await PauseRecordingAsync();
        }

        private async Task OnFinishCommand()
        {
            await FinishAsync();
        }

        public SessionCommandViewModel PreviousCommand { get; }
        public SessionCommandViewModel PauseCommand { get; }
        public SessionCommandViewModel NextCommand { get; }
        public SessionCommandViewModel FinishCommand { get; }

        /// <summary>
        /// Start is refused when devices duplicate a measurement type. When logged in with internet
        /// access, the cloud user is checked first. The screen is kept on only if the session
        /// really started; a false result shows a device alert instead.
        /// </summary>
        private async Task StartRecordingAsync()
        {
            var session = this.Model;
            if (session == null)
                return;

            IsActionBusy = true;
            try
            {
                // Returning here still runs the finally block, so IsActionBusy is always reset.
                if (!CheckDuplicateMeasurementTypes())
                    return;

                ICloudManager cloud = DefaultServiceLocator.Get<ICloudManager>();
                if (cloud.IsLoggedIn && Connectivity.NetworkAccess == NetworkAccess.Internet)
                    _ = await cloud.VerifyCurrentUserAsync(useExistingTokens: false);
                if (!await session.StartRecordingAsync())
                    _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Failure", "Failed to start recording. One of the devices for the session is no longer connected."));
                else
                    Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
                UpdateCommandButtons();
            }
            finally { IsActionBusy = false; }
        }

        /// <summary>
        /// The screen-on flag is cleared in finally, so it drops even when the pause fails or
        /// throws.
        /// </summary>
        private async Task PauseRecordingAsync()
        {
            Session session = Model;
            if (session == null) return;
            this.IsActionBusy = true;

            try
            {
                if (!await session.PauseRecordingAsync())
                    _ = ThreadHelper.Forget(UIHelper.ShowProgressErrorAsync("Failed to pause recording."));
                UpdateCommandButtons();
            }
            finally
            {
                Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
                this.IsActionBusy = false;
            }
        }

        /// <summary>
        /// Unlike StartRecordingAsync, the cloud user check here runs whatever the login or network
        /// state.
        /// </summary>
        private async Task ContinueRecordingAsync()
        {
            Session session = Model;
            if (session == null) return;

            IsActionBusy = true;
            try
            {
                if (!CheckDuplicateMeasurementTypes())
                    return;
                // Cleared before the resume attempt, so a failed resume is not retried on the next
                // device change; a duplicate-type refusal returns before this and leaves the flag
                // as it was.
                _autoPaused = false;
                _ = await DefaultServiceLocator.Get<ICloudManager>().VerifyCurrentUserAsync(useExistingTokens: false);
                if (!await session.ContinueRecordingAsync())
                    _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Missing Device", "Failed to start recording. One of the devices for the session are not connected."));
                else
                    Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;

                UpdateCommandButtons();
            }
            finally { IsActionBusy = false; }
        }

        /// <summary>
        /// Asks DeviceCentral, for each connected device, which measurement types it shares with
        /// others. The first non-empty result shows an alert naming those types and returns false.
        /// With no connected devices there are no intersections and the result is true.
        /// </summary>
        private bool CheckDuplicateMeasurementTypes()
        {
            var duplicates = _deviceCentral.GetConnectedDevices().Select((device) => _deviceCentral.FindMeasurementTypeIntersection(device));
            foreach (var intersections in duplicates)
            {
                if (intersections.Any())
                {
                    var names = string.Join(", ", intersections.Select(x => x.Type.GetUserFriendlyMeasurementTypeName()));
                    _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Duplicate Measurement Types",
                        $"Failed to start recording. One or more connected devices produces the same measurement type. " +
                        $"Please disconnect or disable affected devices before starting a recording.\n\nDuplicates: {names}"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the main thread after a one-second delay. If no devices remain while Recording,
        /// the session is paused and marked auto-paused. If devices exist and the session was
        /// auto-paused, recording resumes. A manual pause never resumes this way. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        private void ConnectedDeviceChange(object s, EventArgs e)
        {
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                try
                {
                    // wait for 1 second to let the state we're checking for update.
                    await Task.Delay(1000);

                    Session session = Model;
                    if (session != null)
                    {
                        //Pause the workout if there are no devices connected
                        if (!_deviceCentral.HasConnectedDevices)
                        {
                            if (session.State == SessionState.Recording)
                            {
                                _autoPaused = true;
                                await PauseRecordingAsync();
                                _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Workout Paused", "Bluetooth device disconnected. Please re-connect a bluetooth device to resume workout recording"));
                            }
                        }
                        else 
                        {
                            if (_autoPaused)
                                await ContinueRecordingAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CYMENIA.Common.Diagnostics.Log.Error("ConnectedDeviceChange: " + ex.Message, ex);
                }
            }));
        }

        /// <summary>
        /// Handlers move from the old session to the new one, so only the current session drives
        /// button updates and step alerts.
        /// </summary>
        private void SessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= SessionStateChanged;
                e.OldSession.ProtocolStepChanged -= SessionStepChanged;
            }

            Model = e.NewSession;

            if (Model != null)
            {
                Model.StateChanged += SessionStateChanged;
                Model.ProtocolStepChanged += SessionStepChanged;
            }
            else
            {
                // With no session nothing is recording, so the screen may sleep again.
                Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
            }

            UpdateCommandButtons();
        }

        private void SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            if (e.NewState == SessionState.Recording)
            {
                // Runs on every transition into Recording, including resumes; StartTimers keeps
                // timers that are still alive, so no duplicates are made.
                StartTimers();
            }
            UpdateCommandButtons();
        }

        private void SessionStepChanged(object sender, EventArgs args)
        {
            UpdateCommandButtons();
            PerformStepChangeAlert();
        }

        private void PerformStepChangeAlert()
        {
            var config = ConfigurationManager.Current;
            // Without a configuration both vibration and sound are used.
            var mode = config == null ? ProtocolStepChangedNotificationMode.Both : config.ProtocolStepChangedNotificationMode;

            if (mode == ProtocolStepChangedNotificationMode.Vibrate ||
                mode == ProtocolStepChangedNotificationMode.Both)
                Vibration.Vibrate(TimeSpan.FromSeconds(0.5));

            if (mode == ProtocolStepChangedNotificationMode.Sound ||
                mode == ProtocolStepChangedNotificationMode.Both)
            {
                SetupStepChangeAudio();

                // A sound that is still playing is not restarted, so fast step changes don't cut
                // it off; otherwise it rewinds to the start before playing.
                if (_stepChangedAudio != null && !_stepChangedAudio.IsPlaying)
                {
                    _stepChangedAudio.Seek(0);
                    _stepChangedAudio.Play();
                }
            }
        }

        /// <summary>
        /// Loads the step-change sound at most once. Exceptions are logged instead of thrown, so a
        /// sound that won't load never stops the step change or the vibration already started.
        /// </summary>
        private void SetupStepChangeAudio()
        {
            if (_stepChangedAudio != null)
                return;

            try
            {
                var stream = ResourceHelper.LoadResourceStream(ResourceHelper.ResourceType.Sound, "step_change.mp3");
                _stepChangedAudio = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                _stepChangedAudio.Load(stream);
                _stepChangedAudio.Loop = false;
            }
            catch (Exception ex)
            {
                CYMENIA.Common.Diagnostics.Log.Error("failed to load audio file", ex);
            }
        }

        private void UpdateCommandButtons()
        {
            //this has to be main thread as it's most likely triggered by commands  
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateNextCommandButton();
                UpdatePreviousCommandButton();
                UpdatePauseCommandButton();
                UpdateFinishCommandButton();
            });
        }

        /// <summary>
        /// Label by state: no session gives "Setup", Complete or Ready gives "Start", Paused gives
        /// "Continue", and Recording gives "Next".
        /// </summary>
        private void UpdateNextCommandButton()
        {
            if (Model == null)
                NextCommand.Label = "Setup";
            else if (Model.State == SessionState.Complete || Model.State == SessionState.Ready)
                NextCommand.Label = "Start";
            else if (Model.State == SessionState.Paused)
                NextCommand.Label = "Continue";
            else
                NextCommand.Label = "Next";

            // calling ChangeCanExecute AFTER Label is set prevents Command from raising PropertyChanged twice
            // (once for the CanExecute property, once for the Label property). 
            NextCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Hidden with no session or no plan, shown while Recording or Paused. In other states with
        /// a plan, such as Ready, the previous visibility is kept.
        /// </summary>
        private void UpdatePreviousCommandButton()
        {
            if (Model == null || !Model.HasProtocolPlan)
                PreviousCommand.IsVisible = false;
            else if (Model.State == SessionState.Recording || Model.State == SessionState.Paused)
                PreviousCommand.IsVisible = true;

            PreviousCommand.ChangeCanExecute();
        }

        private void UpdatePauseCommandButton()
        {
            PauseCommand.ChangeCanExecute();
            // Visible for any session that isn't Complete, even while disabled (e.g. Paused).
            PauseCommand.IsVisible = Model != null && Model.State != SessionState.Complete;
        }

        private void UpdateFinishCommandButton()
        {
            FinishCommand.ChangeCanExecute();
            // Finish appears only when it can run, i.e. while the session is Paused.
            FinishCommand.IsVisible = FinishCommand.IsEnabled;
        }

        /// <summary>
        /// Runs on the main thread. Each timer is built only if missing or disposed, and its
        /// frequency is chosen by background mode when it is built.
        /// </summary>
        private void StartTimers()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (_elapsedTimer == null || _elapsedTimer.IsDisposed)
                {
                    var freq = VO2Application.BackgroundMode ? SessionConstants.ELAPSED_UPDATE_FREQUENCY_BACKGROUND : SessionConstants.ELAPSED_UPDATE_FREQUENCY;
                    _elapsedTimer = new DeviceTimer("elapsed timer", freq, ElapsedTimerLoop);
                }

                if (_dataTimer == null || _dataTimer.IsDisposed)
                {
                    var freq = VO2Application.BackgroundMode ? SessionConstants.DATA_UPDATE_FREQUENCY_BACKGROUND : SessionConstants.DATA_UPDATE_FREQUENCY;
                    _dataTimer = new DeviceTimer("data timer", freq, DataTimerLoop);
                }
            });
        }

        /// <summary>
        /// Per tick: updates elapsed time, refreshes Previous, and alerts when the session reaches
        /// the maximum time. It returns true while the session is Recording or Paused (or absent)
        /// and false otherwise. checkpoint counts the steps reached so the log shows where an
        /// exception hit, e.g. 3 for a throw inside UpdateElapsed.
        /// </summary>
        private bool ElapsedTimerLoop()
        {
            int checkpoint = 0;
            try
            {
                var model = Model;
                if (model != null)
                {
                    checkpoint++;

                    var wasPreviousButtonEnabled = PreviousCommand.IsEnabled;
                    checkpoint++;

                    var oldState = model.State;

                    checkpoint++;
                    model.UpdateElapsed();
                    checkpoint++;
                    var newState = model.State;

                    // Previous is re-evaluated here only if it was enabled before this tick's
                    // update.
                    if (wasPreviousButtonEnabled)
                    {
                        checkpoint++;
                        UpdatePreviousCommandButton();
                    }

                    checkpoint++;
                    // The alert shows only on the tick where UpdateElapsed itself moved the
                    // session from Recording to Paused at or past the limit, so it is shown once.
                    if (model.ElapsedTime >= SessionConstants.MAXIMUM_SESSION_TIME && newState == SessionState.Paused && oldState == SessionState.Recording)
                    {
                        checkpoint++;
                        _ = ThreadHelper.Forget(UIHelper.ShowAlertAsync("Workout Paused", $"Maximum recording time of {SessionConstants.MAXIMUM_SESSION_TIME} reached, Please start a new session to continue."));
                    }

                    checkpoint++;
                    switch (newState)
                    {
                        case SessionState.Recording:
                        case SessionState.Paused: return true;
                        default: return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure it tries to pause the session, then logs with the checkpoint.
                // ExceptionDispatchInfo rethrows with the original stack trace.
                try
                {
                    checkpoint++;
                    _ = ThreadHelper.Forget(PauseRecordingAsync());
                }
                catch (Exception ex2)
                {
                    CYMENIA.Common.Diagnostics.Log.Error($"ElapsedTimerLoop: {checkpoint} " + ex2.Message, ex2);
                    ExceptionDispatchInfo.Capture(ex2).Throw();
                }
                CYMENIA.Common.Diagnostics.Log.Error($"ElapsedTimerLoop: {checkpoint} " + ex.Message, ex);
                ExceptionDispatchInfo.Capture(ex).Throw();
            };

            return true;
        }

        /// <summary>
        /// Updates session data each tick. It returns false once the state is neither Recording nor
        /// Paused, true otherwise or with no session; exceptions are rethrown with their original
        /// stack.
        /// </summary>
        private bool DataTimerLoop()
        {
            try
            {
                var model = Model;
                if (model != null)
                {
                    model.UpdateSession();

                    if (model.State != SessionState.Recording && model.State != SessionState.Paused)
                        return false;
                }
            }
            catch(Exception ex) {
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            return true;
        }
    }
}
