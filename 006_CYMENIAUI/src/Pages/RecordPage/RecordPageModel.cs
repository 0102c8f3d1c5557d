/*
 * View model for the Record page. It attaches to the session manager, the connected devices and
 * the athlete profile, and turns their events into the state of four commands: Previous, Next,
 * Pause and Finish. Next runs RecordAsync, which either runs the setup wizard and creates a
 * session, or moves the existing session on according to its state. Starting or continuing a
 * session is gated by a duplicate-measurement check and the PeldeTix tank-calibration check. While
 * a session records, two DeviceTimer loops poll elapsed time and session data. Other pages drive
 * the same paths through messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using CYMENIA.UI.Pages.RecordPage.Summary;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using DeviceTimer = CYMENIA.Util.DeviceTimer;

namespace CYMENIA.UI.Pages.RecordPage
{
    /// <summary>
    ///   Represents the model for the Record page.
    /// </summary>
    public class RecordPageModel : PageViewModel<Session>
    {
        /// <summary>
        /// Services are resolved once from DefaultServiceLocator in the constructor; the
        /// constructor also attaches its event handlers to them.
        /// </summary>
        private readonly DeviceCentral _deviceCentral;
        private readonly SessionManager _sessionManager;
        private readonly AthleteProfileManager _athleteProfileManager;

        /// <summary>
        /// Created lazily by SetupStepChangeAudio. If loading the resource throws before the player
        /// is created, this stays null and the next step change tries again.
        /// </summary>
        private Plugin.SimpleAudioPlayer.ISimpleAudioPlayer _stepChangedAudio;
        /// <summary>
        /// Both timers are created by StartTimers and replaced only when null or disposed. The
        /// background-mode message disposes them so they are rebuilt with the frequency for the new
        /// mode.
        /// </summary>
        private DeviceTimer _elapsedTimer;
        private DeviceTimer _dataTimer;

        private Athlete _currentAthlete;
        private CarouselLayoutView _selectedView;
        private int _selectedCarouselIndex;
        /// <summary>
        /// Blocks a second FinishAsync while one is running and feeds FinishCommand's can-execute.
        /// Start, pause and continue also set it while they work.
        /// </summary>
        private bool _actionBusy;

        /// <summary>
        /// Throttle stamp for EnsurePeldeTixAnalyzerUserPiece. It starts at construction time, so
        /// the first user-piece check cannot happen until a full USER_PIECE_VALIDATION_TIMEOUT has
        /// passed.
        /// </summary>
        private DateTime _lastUserPieceCheck = DateTime.Now;

        /// <summary>
        ///   Creates and instance of <see cref="RecordPageModel"/>.
        /// </summary>
        public RecordPageModel()
            : base(null)
        {
            // The base is given no model; Model is filled in later by SessionChanged or
            // RecordAsync.
            Title = "Record";

            _sessionManager = DefaultServiceLocator.Get<SessionManager>();
            _athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            _deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

            // This handler and the athlete lambda below are added with += only and are never
            // removed in the shown code.
            _deviceCentral.ConnectedDevicesChanged += ConnectedDeviceChange;
            // Removing before adding keeps this instance's SessionChanged from being attached
            // twice. It cannot detach other instances, because the delegate targets this object.
            _sessionManager.SessionChanged -= SessionChanged;
            _sessionManager.SessionChanged += SessionChanged;
            _athleteProfileManager.CurrentChanged += (sender, e) => UpdateCurrentAthlete();

            PreviousCommand = new SessionCommandViewModel(
                label: "Previous",
                command: CommandFactory.Create(OnPreviousCommand, (_) => Model?.CanProtocolSkipToPrevious ?? false)
            );

            // Next stays enabled with no session, so it can act as "Setup". It is also enabled in
            // Complete, Ready and Paused, and while recording only when the protocol can skip
            // forward.
            NextCommand = new SessionCommandViewModel(
                label: "Next",
                command: CommandFactory.Create(OnNextCommand, (_) => Model is null || 
                                                                      Model.State == SessionState.Complete || 
                                                                      Model.State == SessionState.Ready || 
                                                                      Model.State == SessionState.Paused ||
                                                                      Model.CanProtocolSkipToNext)
            );

            PauseCommand = new SessionCommandViewModel(
                label: "Pause",
                command: CommandFactory.Create(OnPauseCommand, (_) => Model?.State == SessionState.Recording)
            );            

            // Finish is possible only from Paused, and not while another action holds
            // IsActionBusy.
            FinishCommand = new SessionCommandViewModel(
                label: "Finish",
                command: CommandFactory.Create(OnFinishCommand, (_) => Model is not null && !IsActionBusy && Model.State == SessionState.Paused)
            );

            // Assigned through the property so a change notification is raised; index 0 is the
            // default tab.
            SelectedCarouselIndex = 0;

            // Each message handler hands its work to the main thread and does not wait for it, so
            // the sender is not blocked by UI work or dialogs.
            MessageHelper.Subscribe<ShowRecordTabEvent>(this, (sender, message) =>
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    SelectedCarouselIndex = message.CarouselIndex;

                    // Only gives the async lambda something to await; the tab change itself is
                    // synchronous.
                    await NoOp.Task();
                }));
            });

            MessageHelper.Subscribe<StartWorkoutEvent>(this, (sender, message) =>
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    // StartWorkoutEvent goes through the same path as pressing Next, which is
                    // RecordAsync.
                    await NextCommand.ExecuteAsync();

                    UpdateCommandButtons();
                }));
            });

            MessageHelper.Subscribe<FinishWorkoutEvent>(this, (sender, message) =>
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    // Opens the finish page. The step-change vibration or sound then follows as
                    // feedback.
                    await FinishCommand.ExecuteAsync();

                    UpdateCommandButtons();

                    PerformStepChangeAlert();
                }));
            });

            // The message content is not read. StartTimers reads UIHelper.BackgroundMode itself,
            // and the timers are rebuilt only while recording.
            MessageHelper.Subscribe<BackgroundModeMessage>(this, (sender, message) =>
            {
                if (Model?.State == SessionState.Recording)
                {
                    DisposeUtil.SafeDispose(_elapsedTimer);
                    DisposeUtil.SafeDispose(_dataTimer);

                    StartTimers();
                }
            });

            UpdateCurrentAthlete();

            // Replays the current session as a change from null, so a session that already exists
            // when the page is created is attached and the buttons match it.
            SessionChanged(this, new SessionChangedEventArgs(_sessionManager.CurrentSession, null));
        }

        /// <summary>
        ///   <para>
        ///     Gets the current athlete we are using for the tests.
        ///   </para>
        /// </summary>
        public Athlete CurrentAthlete
        {
            get
            {
                return _currentAthlete;
            }
            private set
            {
                SetProperty<Athlete>(ref _currentAthlete, value);
            }
        }

        /// <summary>
        ///   <para>
        ///     Gets the currently selected carousel layout in the page.
        ///   </para>
        /// </summary>
        public CarouselLayoutView SelectedView
        {
            get
            {
                return _selectedView;
            }
            set
            {
                SetProperty<CarouselLayoutView>(ref _selectedView, value);
            }
        }

        /// <summary>
        ///   <para>
        ///     Gets the currently selected carousel layout. By default this value is the 
        ///     index of <see cref="RecordPage.DEVICES_PAGE_INDEX"/> the welcome tab.
        ///   </para>
        /// </summary>
        public int SelectedCarouselIndex
        {
            get
            {
                return _selectedCarouselIndex;
            }
            set
            {
                SetProperty<int>(ref _selectedCarouselIndex, value);
            }
        }

        /// <summary>
        ///   Gets whether we are busy performing an action.
        /// </summary>
        public bool IsActionBusy
        {
            get
            {
                return _actionBusy;
            }
            set
            {
                // Raises its change by name; FinishCommand's predicate reads this flag, but the
                // button is only refreshed by UpdateCommandButtons.
                SetProperty<bool>(ref _actionBusy, value, nameof(IsActionBusy));
            }
        }

        /// <summary>
        ///   Gets whether or not the session is ready to start recording by setting other 
        ///   protocol, overriding, etc.
        /// </summary>
        public bool IsSessionReady
        {
            get
            {
                // Computed from Model. Its change notification is raised only inside
                // UpdateCommandButtons.
                return Model?.State == SessionState.Ready;
            }
        }

        /// <summary>
        ///   Gets the previous command.
        /// </summary>
        public SessionCommandViewModel PreviousCommand { get; }

        /// <summary>
        ///   Gets the pause command.
        /// </summary>
        public SessionCommandViewModel PauseCommand { get; }

        /// <summary>
        ///   Gets the next/start/continue command.
        /// </summary>
        public SessionCommandViewModel NextCommand { get; }

        /// <summary>
        ///   Gets the finish command.
        /// </summary>
        public SessionCommandViewModel FinishCommand { get; }

        /// <summary>
        /// Opens the finish page for the current session. A busy flag stops a second page from
        /// being stacked.
        /// </summary>
        private async Task FinishAsync()
        {
            // Snapshot, so a session swap during the delay does not change which session is
            // finished.
            var model = Model;

            if (model is null || IsActionBusy)
            {
                return;
            }

            IsActionBusy = true;

            try
            {
                // Waits half a second before pushing the page.
                await Task.Delay(500);

                // The page receives the session's Identification, not the Session object.
                var page = new FinishSessionPage(model.Identification);

                await NavigationUtil.PushModalAsync(Navigation, page);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the finish command itself never faults.
                Common.Diagnostics.Log.Error("failed while showing finish session page", ex);
            }
            finally
            {
                IsActionBusy = false;
            }
        }

        private void UpdateCurrentAthlete()
        {
            // Setting null first makes the second assignment a real change even when Current is
            // the same object. A SetProperty that skips equal values will then still notify
            // bindings.
            ThreadHelper.RunOnMainThread(() =>
            {
                CurrentAthlete = null;
                CurrentAthlete = _athleteProfileManager.Current;
            });
        }

        /// <summary>
        /// Clears any syringe or tank calibration state left on a connected PeldeTix. It does
        /// nothing when no such device or handler is found.
        /// </summary>
        private void EnsurePeldeTixAnalyzerInCorrectMode()
        {
            IDevice device = _deviceCentral.FindConnectedPeldeTix();

            if (device is not null)
            {
                IPeldeTixHandler handler = device.GetServiceHandler<IPeldeTixHandler>();

                if (handler is not null)
                {
                    handler.EnsureNotStuckInSyringeCalibrationState();
                    handler.EnsureNotStuckInTankCalibrationState();
                }
            }
        }

        /// <summary>
        /// Only warns when fewer than 100 MB remain. The alert is not awaited, and setup goes on
        /// regardless.
        /// </summary>
        private void EnsureStorageAvailable()
        {
            IFileSystemService service = DefaultServiceLocator.Get<IFileSystemService>();

            double megabytes = service.GetRemainingStorageMB();

            if (megabytes < 100)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync(
                    "Storage Space Low.",
                    "Please ensure there is at least 100MB free storage space on the device.",
                    "OK"
                ));
            }
        }

        /// <summary>
        /// Called from DataTimerLoop on each data tick. It checks the user piece at most once per
        /// USER_PIECE_VALIDATION_TIMEOUT, and only while recording a protocol plan with a PeldeTix
        /// handler present.
        /// </summary>
        private void EnsurePeldeTixAnalyzerUserPiece()
        {
            var session = Model;

            if (session is null || !session.IsRecording)
            {
                return;
            }

            var device = _deviceCentral.FindConnectedPeldeTix();

            if (device is null)
            {
                return;
            }

            var handler = device.GetServiceHandler<IPeldeTixHandler>();

            if (handler is null)
            {
                return;
            }

            if (!session.HasProtocolPlan)
            {
                return;
            }

            var now = DateTime.Now;

            // The stamp is updated only after every earlier guard passes. A tick that returned
            // early above does not restart the throttle window.
            if (now - _lastUserPieceCheck < SessionConstants.USER_PIECE_VALIDATION_TIMEOUT)
            {
                return;
            }

            _lastUserPieceCheck = now;

            // An RMR protocol needs the resting venturi. The alert is not awaited, and the device
            // setting is switched to Resting right away, so later checks in this session do
            // not raise the alert again.
            if (session.ProtocolPlan.Type == ProtocolPlanType.RestingTest && handler.VenturiSize != VO2VenturiSize.Resting)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync(
                        "Incorrect User Piece?",
                        "The device setting for the user piece was not set to the correct value for the RMR protocol, Resting (R)." +
                        "\n\nPlease ensure you are using the correct user piece with the device and the setting is correct in the connected devices list.",
                        "OK"

                ));

                // Read, modify and write back; only VenturiSize is changed in the device settings.
                var settings = device.GetSettings<PeldeTixSettings>();

                settings.VenturiSize = VO2VenturiSize.Resting;
                device.SetSettings(settings);

            }
        }

        /// <summary>
        ///   Warns when the device is set to report as a metabolic simulator.
        /// </summary>
        private async Task EnsurePeldeTixAnalyzerReportingModeAsync()
        {
            // Only warns about the reporting mode and never blocks. The alert is awaited, so
            // StartRecordingAsync waits for the user to dismiss it. ContinueRecordingAsync does
            // not call this.
            if (Model is null)
            {
                return;
            }

            var device = _deviceCentral.FindConnectedPeldeTix();

            if (device is null)
            {
                return;
            }

            var handler = device.GetServiceHandler<IPeldeTixHandler>();

            if (handler is null)
            {
                return;
            }

            // Older device versions without reporting-mode support skip the warning entirely.
            if (!PeldeTixDeviceVersionHelper.SupportsReportingMode(handler.DeviceVersion))
            {
                return;
            }

            if (handler.ReportingMode == VO2ReportingMode.Calibrator)
            {
                await UIHelper.ShowAlertAsync("VO2 Reporting Mode", "The device setting for the reporting mode is set to metabolic simulator." + 
                    $"\n\nIf you are using the device on a person, please change the reporting mode in the settings tab." , "OK");
            }
        }

        /// <summary>
        ///   <para>
        ///     Checks to see if the PeldeTix Analyzer on this device has a recent calibration that it 
        ///     can use to perform the workout. If it doesn't then we cannot proceed with the session.
        ///   </para>
        /// </summary>
        private async Task<bool> EnsurePeldeTixTankCalibrationAsync()
        {
            // Returns true whenever the check cannot be made (no session, no device, no handler,
            // or no tank-calibration support). Only a known, uncalibrated tank blocks recording.
            if (Model is null)
            {
                return true;
            }

            var device = _deviceCentral.FindConnectedPeldeTix();

            if (device is null)
            {
                return true;
            }

            var handler = device.GetServiceHandler<IPeldeTixHandler>();

            if (handler is null)
            {
                return true;
            }

            if (!handler.SupportsGasTankCalibration())
            {
                return true;
            }

            // A tank that is calibrating right now counts as acceptable; only "not calibrating and
            // not calibrated" fails.
            if (!handler.IsCalibratingTank && !handler.IsTankCalibrated)
            {
                await UIHelper.ShowAlertAsync("VO2 Tank Calibration Required",
                    "The device has not completed gas tank calibration, session recording cannot be started.", "OK");

                // Navigation is started without waiting. The method returns false right away,
                // while the pop to root and the one-step calibration wizard run afterwards on the
                // main thread.
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    await NavigationUtil.PopToRootAsync(ViewModel.GetNavigation());

                    WizardItemViewModel[] wizardViewModels = {
                        new GasTankCalibrationPageModel()
                    };

                    // The page is disposed when the lambda ends, after ShowModalAsync has
                    // completed.
                    using var calibrationPage = new StartRecordingPage(new StartRecordingPageModel(new WizardViewModel(wizardViewModels)));
                    await calibrationPage.ShowModalAsync(ViewModel.GetNavigation());
                }));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the setup wizard and returns the chosen protocol, name, notes and activity type. If
        /// the wizard does not succeed, it throws TaskCanceledException, which RecordAsync catches
        /// to abandon setup.
        /// </summary>
        private async Task<SetupRecordingModel> SetupRecordingAsync(Athlete currentAthlete)
        {
            // The wizard steps share instances: settings read the selection, and session details
            // and the user-piece step read the settings. The results are then read from these same
            // objects after the wizard closes.
            var protocolSelectionViewModel = new ProtocolSelectionPageModel();
            var protocolSettings = new ProtocolSettingsPageModel(protocolSelectionViewModel);
            var sessionDetails = new SessionDetailsPageModel(protocolSettings);

            WizardItemViewModel[] wizardViewModels = {
                protocolSelectionViewModel,
                protocolSettings,
                new ConfirmAthletePageModel(),
                sessionDetails,
                new ValidateVO2DevicePageModel(),
                new GasTankCalibrationPageModel(),
                new ConfirmUserPiecePageModel(protocolSettings),
                new ConfirmMaskSizePageModel(),
                new FlowCalibrateVmProPageModel(),
                new AmbientGasCalibrateVmProPageModel(false)
            };


            using var startRecordingPage = new StartRecordingPage(new StartRecordingPageModel(new WizardViewModel(wizardViewModels)));

            bool succeeded = await startRecordingPage.ShowModalAsync(ViewModel.GetNavigation());

            if (succeeded)
            {
                var protocol = protocolSettings.ProtocolPlan;

                // Custom protocols are not added to the recently used list. The activity type is
                // recorded even when protocol is null.
                if (protocol is not null && !protocolSettings.IsCustomProtocol)
                {
                    // Save protocol to lastUsedProtocolPlans list
                    ConfigurationManager.Current?.AddLastUsedProtocolPlan(protocol, currentAthlete);
                }

                // Save activity type to lastUsedActivityTypes list
                ConfigurationManager.Current?.AddLastUsedActivityType(protocol, currentAthlete, sessionDetails.ActivityType);

                // Saving the configuration is not awaited; a slow save does not delay session
                // creation.
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());

                var details = new SetupRecordingModel()
                {
                    Protocol = protocolSettings.ProtocolPlan,
                    Name = sessionDetails.SessionName,
                    Notes = sessionDetails.SessionNotes,
                    ActivityType = sessionDetails.ActivityType
                };

                return details;
            }

            throw new TaskCanceledException();
        }

        /// <summary>
        ///   Performs the action to record with this page.
        /// </summary>
        public async Task RecordAsync()
        {
            // Every exception is logged here rather than thrown to the command. The finally block
            // refreshes the buttons on every exit, early returns included.
            try
            {
                // 1) Ensure an athlete is selected first, maybe move this 
                // to the top level as a wizard step greeting.
                Athlete currentAthlete = _athleteProfileManager.Current;

                if (currentAthlete == null)
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Athlete Required",
                        "Please select or create an athlete", null, "OK"));

                    return;
                }

                // 2) Make sure we havev at least on connected device to start the test.
                if (!_deviceCentral.HasConnectedDevices)
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Connected Devices Not Found",
                        "Please connect a device prior to starting a workout", "OK"));

                    // Sends the user to the devices tab so they can connect something.
                    SelectedCarouselIndex = RecordPage.DEVICES_PAGE_INDEX;

                    return;
                }

                // Session setup wizard
                if (Model == null || !_sessionManager.HasCurrentSession)
                {
                    SetupRecordingModel sessionSettings;

                    try
                    {
                        sessionSettings = await SetupRecordingAsync(currentAthlete);
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled wizard leaves no session and shows nothing.
                        return;
                    }

                    // Make sure we aren't stuck in calibration mode from a previous crash.
                    // Useful for treadmills and the device as well, to avoid getting stuck in syringe
                    // mode from dirty calibration data.
                    EnsurePeldeTixAnalyzerInCorrectMode();

                    // Now check for remaining storage space.
                    EnsureStorageAvailable();

                    // Create the session and an initial set for it, but don't
                    // start the session yet.
                    Model = await _sessionManager.CreateNewSessionAsync(currentAthlete, sessionSettings.Protocol);

                    if (Model != null)
                    {
                        // Blank or whitespace-only name and notes leave the session's own values
                        // in place.
                        Model.Meta.ActivityType = sessionSettings.ActivityType;

                        if (!string.IsNullOrWhiteSpace(sessionSettings.Name))
                        {
                            Model.Name = sessionSettings.Name;
                        }

                        if (!string.IsNullOrWhiteSpace(sessionSettings.Notes))
                        {
                            Model.Notes = sessionSettings.Notes;
                        }
                    }

                    // Move to measuring tab
                    if (SelectedCarouselIndex == RecordPage.DEVICES_PAGE_INDEX)
                    {
                        SelectedCarouselIndex = RecordPage.FIRST_DATABOARD_PAGE_INDEX;
                    }

                    return;
                }

                // States without a case, such as Complete, fall through and do nothing here.
                switch (Model.State)
                {
                    case SessionState.Ready:
                        await StartRecordingAsync();
                        break;

                    // Next while recording skips a step by pausing, moving the protocol on and
                    // continuing. Without a protocol plan, the session is paused and stays paused
                    // until Next is pressed again.
                    case SessionState.Recording:
                        await PauseRecordingAsync();

                        UpdateCommandButtons();

                        // skip to next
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
            catch (Exception ex)
            {
                Common.Diagnostics.Log.Error($"RecordAsync failed. {ex.Message}", ex);
            }
            finally
            {
                UpdateCommandButtons();
            }
        }

        /// <summary>
        ///   Changes the current protocol step to the previous step.
        /// </summary>
        private async Task OnPreviousCommand()
        {
            // Same pause, move and continue sequence as the Next skip, going back one step
            // instead.
            if (Model is null)
            {
                return;
            }

            await PauseRecordingAsync();
            UpdateCommandButtons();

            await Model.ProtocolGotoPreviousAsync();
            await ContinueRecordingAsync();
        }

        /// <summary>
        ///   <para>
        ///     Changes the currnet protocol step to the next step, or unpauses the session if it was 
        ///     paused.
        ///   </para>
        /// </summary>
        private async Task OnNextCommand()
        {
            await RecordAsync();
        }

        /// <summary>
        ///   Pauses the active session.
        /// </summary>
        private async Task OnPauseCommand()
        {
            await PauseRecordingAsync();
        }

        /// <summary>
        ///   Finishes the active session.
        /// </summary>
        private async Task OnFinishCommand()
        {
            await FinishAsync();
        }

        /// <summary>
        /// Runs the checks in order: duplicate measurement types, then the reporting-mode warning,
        /// then tank calibration, and only then the model's start. Any early return still clears
        /// the busy flag and refreshes the buttons.
        /// </summary>
        private async Task StartRecordingAsync()
        {
            var model = Model;

            if (model is null)
            {
                return;
            }

            IsActionBusy = true;

            try
            {
                if (!CheckDuplicateMeasurementTypes())
                    return;

                await EnsurePeldeTixAnalyzerReportingModeAsync();

                if (!await EnsurePeldeTixTankCalibrationAsync())
                {
                    return;
                }

                // A false result means the session could not start; the alert blames a device that
                // is no longer connected.
                var result = await model.StartRecordingAsync();

                if (!result)
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Failure", "Failed to start recording. One of the devices for the session is no longer connected.", "OK"));

                    return;
                }

                // The screen is kept awake only once recording has actually started.
                DeviceDisplay.KeepScreenOn = true;
            }
            finally
            {
                IsActionBusy = false;
                UpdateCommandButtons();
            }
        }

        /// <summary>
        ///   Pauses the currently active recording session.
        /// </summary>
        private async Task PauseRecordingAsync()
        {
            // Pauses the model and reports a failure with a two-second progress error. The screen
            // is allowed to sleep again even when the pause failed.
            var model = Model;

            if (model is null)
            {
                return;
            }

            IsActionBusy = true;

            try
            {
                var result = await model.PauseRecordingAsync();

                if (!result)
                {
                    ThreadHelper.Forget(UIHelper.ShowProgressErrorAsync("Failed to pause recording.", null, TimeSpan.FromSeconds(2)));
                }
            }
            finally
            {
                DeviceDisplay.KeepScreenOn = false;
                IsActionBusy = false;
                UpdateCommandButtons();
            }
        }

        /// <summary>
        ///   Continues the currently active recording session.
        /// </summary>
        private async Task ContinueRecordingAsync()
        {
            // Unlike starting, continuing skips the reporting-mode warning but first verifies the
            // cloud user. An exception from that check propagates to the caller after the finally
            // block runs.
            var model = Model;

            if (model is null)
            {
                return;
            }

            IsActionBusy = true;

            try
            {
                if (!CheckDuplicateMeasurementTypes())
                    return;

                // Verify to continue onto other step only if the user is not logged out
                await DefaultServiceLocator.Get<ICloudManager>().VerifyCurrentUserAsync();

                if (!await EnsurePeldeTixTankCalibrationAsync())
                {
                    return;
                }

                var result = await model.ContinueRecordingAsync();

                if (!result)
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Missing Device", "Failed to start recording. One of the devices for the session are not connected.", "OK"));
                    return;
                }

                DeviceDisplay.KeepScreenOn = true;
            }
            finally
            {
                IsActionBusy = false;
                UpdateCommandButtons();
            }
        }

        /// <summary>
        /// Returns false at the first connected device whose measurement types overlap another
        /// device, so the alert lists only that device's duplicates. No connected devices returns
        /// true.
        /// </summary>
        private bool CheckDuplicateMeasurementTypes()
        {
            // Check for duplicate measurement types
            foreach (IDevice device in _deviceCentral.GetConnectedDevices())
            {
                // Get the measurement types that somewhere else in the chain produces the same measurement types.
                IEnumerable<MeasurementIdentifier> intersection = _deviceCentral.FindMeasurementTypeIntersection(device);

                if (intersection.Any())
                {
                    // Turns each duplicated identifier into its user-friendly type name and joins
                    // them with commas for the alert text.
                    string items = string.Join(", ", intersection.Select(x => x.Type.GetUserFriendlyMeasurementTypeName()));

                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Duplicate Measurement Types",
                        $"Failed to start recording. One or more connected devices produces the same measurement type. Please disconnect or disable affected devices before starting a recording.\n\nDuplicates: {items}", "OK"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///   Change the button visibility/enabled state based upon the current state of connected device.
        /// </summary>
        private void ConnectedDeviceChange(object s, EventArgs e)
        {
            UpdateCommandButtons();
        }

        /// <summary>
        /// Swaps the tracked session on the main thread. Handlers are removed from both the old
        /// session and the current Model, which covers a Model that RecordAsync set and that
        /// differs from OldSession. Handlers are then added to the new one.
        /// </summary>
        private void SessionChanged(object sender, SessionChangedEventArgs e)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                try
                {
                    if (e.OldSession != null)
                    {
                        e.OldSession.StateChanged -= SessionStateChanged;
                        e.OldSession.ProtocolStepChanged -= SessionStepChanged;
                    }

                    if (Model != null)
                    {
                        Model.StateChanged -= SessionStateChanged;
                        Model.ProtocolStepChanged -= SessionStepChanged;
                    }

                    Model = e.NewSession;

                    if (Model != null)
                    {
                        Model.StateChanged += SessionStateChanged;
                        Model.ProtocolStepChanged += SessionStepChanged;
                    }
                    else
                    {
                        // With no session left, the screen may sleep again.
                        DeviceDisplay.KeepScreenOn = false;
                    }
                }
                finally
                {
                    UpdateCommandButtons();
                }
            });
        }

        /// <summary>
        /// Entering Recording starts the timers. They are not stopped here; they end through the
        /// return values of their loops.
        /// </summary>
        private void SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (e.NewState == SessionState.Recording)
                {
                    StartTimers();
                }

                UpdateCommandButtons();
            });
        }

        /// <summary>
        /// Not marshalled here. UpdateCommandButtons moves itself to the main thread, but the alert
        /// runs on the thread that raised the event.
        /// </summary>
        private void SessionStepChanged(object sender, EventArgs args)
        {
            UpdateCommandButtons();
            PerformStepChangeAlert();
        }

        private void PerformStepChangeAlert()
        {
            // Without a configuration, Both is used. For example, Sound skips the vibration and
            // plays the clip from its start, unless it is already playing.
            ProtocolStepChangedNotificationMode? mode = ConfigurationManager.Current?.ProtocolStepChangedNotificationMode ?? ProtocolStepChangedNotificationMode.Both;

            if (mode == ProtocolStepChangedNotificationMode.Vibrate || mode == ProtocolStepChangedNotificationMode.Both)
            {
                Vibration.Vibrate(TimeSpan.FromSeconds(0.5));
            }

            if (mode == ProtocolStepChangedNotificationMode.Sound || mode == ProtocolStepChangedNotificationMode.Both)
            {
                SetupStepChangeAudio();

                if (_stepChangedAudio is not null && !_stepChangedAudio.IsPlaying)
                {
                    _stepChangedAudio.Seek(0);
                    _stepChangedAudio.Play();
                }
            }
        }

        /// <summary>
        /// Creates the player once. Later calls return at the first check, even if an earlier Load
        /// threw after the player was assigned.
        /// </summary>
        private void SetupStepChangeAudio()
        {
            if (_stepChangedAudio != null)
            {
                return;
            }

            try
            {
                var stream = ResourceHelper.LoadResourceStream(ResourceHelper.ResourceType.Sound, "step_change.mp3");

                _stepChangedAudio = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

                _stepChangedAudio.Load(stream);
                _stepChangedAudio.Loop = false;
            }
            catch (Exception ex)
            {
                Common.Diagnostics.Log.Error("failed to load audio file", ex);
            }
        }

        /// <summary>
        ///   <para>
        ///     Updates the labels and state of the command buttons based upon 
        ///     our current state.
        ///   </para>
        /// </summary>
        public void UpdateCommandButtons()
        {
            // Every refresh runs on the main thread, so it is safe to call from timer or device
            // event threads.
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateNextCommandButton();
                UpdatePreviousCommandButton();
                UpdatePauseCommandButton();
                UpdateFinishCommandButton();

                RaisePropertyChanged(nameof(IsSessionReady));
            });
        }

        /// <summary>
        /// Label mapping: no session gives "Setup", Complete or Ready gives "Start", Paused gives
        /// "Continue", and anything else, such as Recording, gives "Next".
        /// </summary>
        private void UpdateNextCommandButton()
        {
            if (Model is null)
            {
                NextCommand.Label = "Setup";
            }
            else if (Model.State == SessionState.Complete || Model.State == SessionState.Ready)
            {
                NextCommand.Label = "Start";
            }
            else if (Model.State == SessionState.Paused)
            {
                NextCommand.Label = "Continue";
            }
            else
            {
                NextCommand.Label = "Next";
            }

            NextCommand.ChangeCanExecute();
        }

        private void UpdatePreviousCommandButton()
        {
            // Visibility is only switched on in Recording or Paused. In Ready or Complete with a
            // plan, the button keeps whatever visibility it last had.
            if (Model is null || !Model.HasProtocolPlan)
            {
                PreviousCommand.IsVisible = false;
            }
            else
            {
                if (Model.State == SessionState.Recording || Model.State == SessionState.Paused)
                {
                    PreviousCommand.IsVisible = true;
                }
            }

            PreviousCommand.ChangeCanExecute();
        }

        private void UpdatePauseCommandButton()
        {
            PauseCommand.ChangeCanExecute();
            // Shown for any session that is not Complete, but enabled only while Recording, so a
            // paused session shows it disabled.
            PauseCommand.IsVisible = Model is not null && Model.State != SessionState.Complete;
        }

        private void UpdateFinishCommandButton()
        {
            // ChangeCanExecute runs first, then visibility copies IsEnabled. The button therefore
            // appears only when Paused and not busy.
            FinishCommand.ChangeCanExecute();
            FinishCommand.IsVisible = FinishCommand.IsEnabled;
        }

        /// <summary>
        /// Creates each timer only when it is missing or disposed, so repeated Recording events do
        /// not stack timers. The frequency is fixed when a timer is created.
        /// </summary>
        private void StartTimers()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (_elapsedTimer is null || _elapsedTimer.IsDisposed)
                {
                    DisposeUtil.SafeDispose(_elapsedTimer);
                    TimeSpan elapsedFrequency = UIHelper.BackgroundMode ? SessionConstants.ELAPSED_UPDATE_FREQUENCY_BACKGROUND : SessionConstants.ELAPSED_UPDATE_FREQUENCY;
                    _elapsedTimer = new DeviceTimer("elapsed timer", elapsedFrequency, ElapsedTimerLoop);
                }

                if (_dataTimer is null || _dataTimer.IsDisposed)
                {
                    DisposeUtil.SafeDispose(_dataTimer);
                    TimeSpan dataFrequency = UIHelper.BackgroundMode ? SessionConstants.DATA_UPDATE_FREQUENCY_BACKGROUND : SessionConstants.DATA_UPDATE_FREQUENCY;
                    _dataTimer = new DeviceTimer("data timer", dataFrequency, DataTimerLoop);
                }
            });
        }

        /// <summary>
        /// One elapsed tick. It returns true while the session is Recording or Paused, and also
        /// when there is no session. It returns false for any other state.
        /// </summary>
        private bool ElapsedTimerLoop()
        {
            // Counts how far the tick got, so a logged failure shows which step threw.
            int step = 0;

            try
            {
                var model = Model;

                if (model is not null)
                {
                    step++;

                    var previousWasEnabled = PreviousCommand.IsEnabled;

                    step++;

                    // The state is read before and after UpdateElapsed to detect a Recording to
                    // Paused change caused by this tick.
                    var modelLastState = model.State;

                    step++;

                    model.UpdateElapsed();

                    step++;

                    var modelNewState = model.State;

                    // The Previous button is refreshed only when it was enabled, so it can be
                    // switched off as the protocol reaches its start.
                    if (previousWasEnabled)
                    {
                        step++;

                        UpdatePreviousCommandButton();
                    }

                    step++;

                    // End after maximum recording time has elapsed.
                    if (model.ElapsedTime >= SessionConstants.MAXIMUM_SESSION_TIME && modelNewState == SessionState.Paused && modelLastState == SessionState.Recording)
                    {
                        step++;

                        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Workout Paused",
                            $"Maximum recording time of {SessionConstants.MAXIMUM_SESSION_TIME} reached, Please start a new session to continue.", "OK"));
                    }

                    step++;

                    if (modelNewState == SessionState.Recording || modelNewState == SessionState.Paused)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    step++;

                    // A failing tick pauses the session without waiting. The inner catch only sees
                    // exceptions thrown synchronously while starting that pause.
                    ThreadHelper.Forget(PauseRecordingAsync());
                }
                catch (Exception inner)
                {
                    Common.Diagnostics.Log.Error($"ElapsedTimerLoop: {step} " + inner.Message, inner);

                    ExceptionDispatchInfo.Capture(inner).Throw();
                }

                Common.Diagnostics.Log.Error($"ElapsedTimerLoop: {step} " + ex.Message, ex);

                // Rethrown with its original stack trace after logging, so the failure reaches the
                // DeviceTimer.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            return true;
        }

        /// <summary>
        /// One data tick: refresh the session, then run the user-piece check. It returns false once
        /// the session leaves Recording and Paused, and true when there is no session.
        /// </summary>
        private bool DataTimerLoop()
        {
            try
            {
                var model = Model;

                if (model is not null)
                {
                    model.UpdateSession();

                    if (model.State != SessionState.Recording && model.State != SessionState.Paused)
                    {
                        return false;
                    }

                    EnsurePeldeTixAnalyzerUserPiece();
                }

            }
            catch (Exception ex)
            {
                // Rethrows with the original stack trace; nothing is logged here.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            return true;
        }
    }
}
