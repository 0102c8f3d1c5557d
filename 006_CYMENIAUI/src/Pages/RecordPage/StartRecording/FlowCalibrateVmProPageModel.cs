/*
 * Guides the user through syringe flow calibration of a PeldeTix VO2 device, in steps for
 * settings, waiting for the device, calibrating and complete. The page is only shown when the
 * device version supports flow calibration. UpdateVO2DeviceStatus runs on the main thread, reads
 * the handler's state and moves the page through SetCalibrationState. SetCalibrationState sets
 * step visibility, Next visibility and the metrics warning. Starting calibration sends a one- or
 * three-litre request to the handler. Once the handler reports CalibrateFlowSensor, a timer-driven
 * metronome toggles a progress bar and alternates two beeps at a rate chosen by venturi size. The
 * timer is disposed on completion, restart, hide and dispose; the audio players are disposed only
 * on dispose.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Util;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;

using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class FlowCalibrateVmProPageModel : BaseStartRecordingPageModel
    {
        /// <summary>
        /// Created once in BeginMetronome and reused until disposed. Its period is AnimationTime
        /// plus the 100 ms padding.
        /// </summary>
        private DeviceTimer?                 _metronomeTimer;
        /// <summary>
        /// Plays when the bar refills, while the second player plays when it empties. Beep and
        /// Beep2 do nothing while their player is null, for example after a load failure.
        /// </summary>
        private ISimpleAudioPlayer?          _metronomeBeepAudio;
        private ISimpleAudioPlayer?          _metronomeBeepAudio2;
        /// <summary>
        /// Backing field for State, the page's own step, which is kept apart from the handler's
        /// device state.
        /// </summary>
        private FlowCalibrationStates        _calibrationState;
        private SyringeCalibrationMetrics?   _calibrationMetrics;
        private bool                         _showCalibrationMetricsWarning;
        private bool                         _waitingForCalibrationMode;
        private bool                         _isFirstStepVisible  = true;
        private bool                         _isSecondStepVisible;
        private bool                         _isThirdStepVisible;
        private string                       _breathStateText     = "";
        private Color                        _inaleIndicatorColor;
        private string                       _calibrationStatusString = "";
        private string                       _goalString              = "";
        /// <summary>
        /// The metronome flips this between 1 and 0 on each timer tick.
        /// </summary>
        private double                       _progress;
        /// <summary>
        /// Milliseconds per tick minus the 100 ms padding, set in BeginMetronome.
        /// </summary>
        private int                          _animationTime;
        private Color                        _progressColor;

        public FlowCalibrateVmProPageModel()
            : base("Flow Calibration")
        {
            StartCalibrationCommand   = new BaseCommand(OnStartCalibrationCommand);
            RestartCalibrationCommand = new BaseCommand(OnRestartCalibrationCommand);
            SkipCalibrationCommand    = new BaseCommand(OnSkipCalibrationCommand);
            SyringeModes = new PickerViewModel();
            // ShowAsync later selects one of these by the handler's venturi size: one litre for
            // Resting, three litres for any other size.
            SyringeModes.Add("1L - One Litre", PeldeTixDeviceSyringeMode.OneLitreTenBreath, false);
            SyringeModes.Add("3L - Three Litres", PeldeTixDeviceSyringeMode.ThreeLitreTenBreath, true);
            Progress =  0.0;
            ProgressColor = Themes.Theme.VmColor;
            InaleIndicatorColor = Themes.Theme.VmColor;
        }

        public override bool RequiresVO2Device => true;

        public IBaseCommand RestartCalibrationCommand { get; }
        public IBaseCommand StartCalibrationCommand   { get; }
        public IBaseCommand SkipCalibrationCommand    { get; }

        public PickerViewModel SyringeModes     { get; }

        public bool WaitingForCalibrationMode
        {
            get => _waitingForCalibrationMode;
            set => SetProperty(ref _waitingForCalibrationMode, value);
        }

        public bool IsFirstStepVisible
        {
            get => _isFirstStepVisible;
            set => SetProperty(ref _isFirstStepVisible, value);
        }

        public bool IsSecondStepVisible
        {
            get => _isSecondStepVisible;
            set => SetProperty(ref _isSecondStepVisible, value);
        }

        public bool IsThirdStepVisible
        {
            get => _isThirdStepVisible;
            set => SetProperty(ref _isThirdStepVisible, value);
        }

        public Color InaleIndicatorColor
        {
            get => _inaleIndicatorColor;
            set => SetProperty(ref _inaleIndicatorColor, value);
        }

        public string BreathStateText {
            get => _breathStateText;
            set => SetProperty(ref _breathStateText, value);
        }

        public string CalibrationStatusString
        {
            get => _calibrationStatusString;
            set => SetProperty(ref _calibrationStatusString, value);
        }

        public string GoalString {
            get => _goalString;
            set => SetProperty(ref _goalString, value);
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public int AnimationTime
        {
            get => _animationTime;
            set => SetProperty(ref _animationTime, value);
        }

        public Color ProgressColor
        {
            get => _progressColor;
            set => SetProperty(ref _progressColor, value);
        }

        public FlowCalibrationStates State
        {
            get => _calibrationState;
            set => SetProperty(ref _calibrationState, value);
        }

        public SyringeCalibrationMetrics? CalibrationMetrics
        {
            get => _calibrationMetrics;
            set => SetProperty(ref _calibrationMetrics, value);
        }

        public bool ShowCalibrationMetricsWarning
        {
            get => _showCalibrationMetricsWarning;
            set => SetProperty(ref _showCalibrationMetricsWarning, value);
        }

        public override async Task<bool> PrepareToShowAsync(WizardViewModel wizardViewModel)
        {
            // If the base class rejects the page, it is not shown, whatever the device is.
            if (!await base.PrepareToShowAsync(wizardViewModel))
            {
                return false;
            }

            // The page is skipped unless the connected VO2 device is a PeldeTix handler whose
            // version supports flow calibration.
            return GetConnectedVO2Device() is IPeldeTixHandler d && PeldeTixDeviceVersionHelper.SupportsFlowCalibration(d.DeviceVersion);
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            Progress = 0;
            ProgressColor = Themes.Theme.VmColor;

            // Without a PeldeTix handler, the step and syringe selection are left to
            // UpdateVO2DeviceStatus, which falls back to Settings when no handler is present.
            if(CheckedDeviceHandlerValid is IPeldeTixHandler handler)
            {
                if(handler.IsSyringeCalibrated)
                {
                    SetCalibrationState(FlowCalibrationStates.CompleteCalibration);
                }
                else
                {
                    SetCalibrationState(FlowCalibrationStates.Settings);  
                }

                if(handler.VenturiSize == VO2VenturiSize.Resting)
                {
                    SyringeModes.SetSelectedItemByValue(PeldeTixDeviceSyringeMode.OneLitreTenBreath);
                }
                else
                {
                    SyringeModes.SetSelectedItemByValue(PeldeTixDeviceSyringeMode.ThreeLitreTenBreath);
                }
            }

            UpdateVO2DeviceStatus();

            // The screen is kept on while the user pumps the syringe, and HideAsyc turns this off
            // again.
            DeviceDisplay.KeepScreenOn = true;
        }

        public override async Task HideAsyc()
        {
            // Disposal and connection are checked first, so the handler is only called while it is
            // live and its device is connected.
            if (CheckedDeviceHandlerValid is IPeldeTixHandler handler && !handler.IsDisposed  && handler.Device.IsConnected)
            {
                handler.EnsureNotStuckInSyringeCalibrationState();
            }

            await base.HideAsyc();

            // Only the timer is stopped on hide; the audio players are kept until dispose.
            DisposeUtil.SafeDispose(_metronomeTimer);
            DeviceDisplay.KeepScreenOn = false;
        }

        protected override void UpdateVO2DeviceStatus()
        {
            if (IsDisposed)
            {
                return;
            }

            // When called off the main thread, the method reposts itself and returns, so bound
            // properties are only set on the main thread.
            if (!ThreadHelper.IsOnMainThread)
            {
                ThreadHelper.RunOnMainThread(UpdateVO2DeviceStatus);
                return;
            }

            var handler = CheckedDeviceHandlerValid;
            if (handler == null)
            {
                CalibrationStatusString = "Not connected";
                SetCalibrationState(FlowCalibrationStates.Settings);
                return;
            }
            CalibrationStatusString = handler.GetFlowCalibrationProgressString();
            InaleIndicatorColor = BreathStateHelper.GetColor(handler.BreathState);
            BreathStateText = BreathStateHelper.ToUiString(handler.BreathState);
            // Settings is sticky: status updates re-apply it, and only the start command moves the
            // page out of it.
            if (State == FlowCalibrationStates.Settings)
            {
                SetCalibrationState(FlowCalibrationStates.Settings);
            }
            else if (State == FlowCalibrationStates.BeginCalibration)
            {
                // The page waits here for the device to enter CalibrateFlowSensor. Until then,
                // every status update calls RequestFlowRecalibration again and keeps
                // BeginCalibration. On entry, the audio is loaded and the metronome is started.
                switch (handler.State)
                {
                    case PeldeTixDeviceState.CalibrateFlowSensor:
                        SetupMetronomeBeepAudio();
                        BeginMetronome();
                        SetCalibrationState(FlowCalibrationStates.Calibrating);
                        break;
                    default:
                        handler.RequestFlowRecalibration();
                        SetCalibrationState(FlowCalibrationStates.BeginCalibration);
                        break;
                }
            }
            else
            {
                // In Calibrating or CompleteCalibration, the handler's flags decide the step, and
                // a finished calibration takes precedence over one in progress.
                if (handler.IsSyringeCalibrated)
                {
                    SetCalibrationState(FlowCalibrationStates.CompleteCalibration);
                }
                else if (handler.IsCalibratingSyringe)
                {
                    SetCalibrationState(FlowCalibrationStates.Calibrating);
                }
                else
                {
                    SetCalibrationState(FlowCalibrationStates.Settings);
                }
            }
        }

        /// <summary>
        /// Next is visible only in CompleteCalibration, because only that step shows the third
        /// panel.
        /// </summary>
        private void SetCalibrationState(FlowCalibrationStates state)
        {
            State = state;
            switch (state)
            {
                case FlowCalibrationStates.Settings:
                    IsFirstStepVisible         = true;
                    IsSecondStepVisible        = false;
                    IsThirdStepVisible         = false;
                    WaitingForCalibrationMode  = false;
                    break;
                case FlowCalibrationStates.BeginCalibration:
                    IsFirstStepVisible         = false;
                    IsSecondStepVisible        = false;
                    IsThirdStepVisible         = false;
                    WaitingForCalibrationMode  = true;
                    // Clearing the metrics turns the warning below off until a new result arrives.
                    CalibrationMetrics         = null;
                    break;
                case FlowCalibrationStates.Calibrating:
                    IsFirstStepVisible         = false;
                    IsSecondStepVisible        = true;
                    IsThirdStepVisible         = false;
                    WaitingForCalibrationMode  = false;
                    break;
                case FlowCalibrationStates.CompleteCalibration:
                    CalibrationStatusString    = "";
                    IsFirstStepVisible         = false;
                    IsSecondStepVisible        = false;
                    IsThirdStepVisible         = true;
                    WaitingForCalibrationMode  = false;
                    if (CheckedDeviceHandlerValid is IPeldeTixHandler handler)
                    {
                        CalibrationMetrics = handler.SyringeCalibrationMetrics;
                    }
                    // The metronome stops once calibration is complete.
                    DisposeUtil.SafeDispose(_metronomeTimer);
                    break;
            }
            IsNextVisible = IsThirdStepVisible;
            // The warning shows whenever validation returns anything other than Good.
            if (CalibrationMetrics != null)
            {
                ShowCalibrationMetricsWarning = SyringeCalibration.Validate(CalibrationMetrics.Value) != SyringeCalibration.ValidationResult.Good;
            }
            else
            {
                ShowCalibrationMetricsWarning = false;
            }
        }

        /// <summary>
        /// Only the three flow calibration codes get text; any other code yields an empty string.
        /// </summary>
        protected override string TranslateVO2DeviceErrorCode(int errorCode)
        {
            var s = string.Empty;
            switch (errorCode)
            {
                // flow calibration errors
                case FlowCalibrationErrorConstants.GoalVolumeOutOfRange:
                    s = "Volume out of range.\nCauses: no filter disc installed, wrong user piece selected or not pumping the syringe end-to-end.";
                    break;
                case FlowCalibrationErrorConstants.StandardDeviationTooHigh:
                    s = "Calibration reset from to much variance between each breath (tidal volumes).";
                    break;
                case FlowCalibrationErrorConstants.RfOutOfRange:
                    s = "Respiratory frequency out of range.\nPump with the metronome on-screen.";
                    break;
            }
            return s;
        }

        private void OnStartCalibrationCommand()
        {
            if (IsDisposed)
            {
                return;
            }

            if (CheckedDeviceHandlerValid is IPeldeTixHandler handler)
            {
                SetCalibrationState(FlowCalibrationStates.BeginCalibration);
                // OneLitreTenBreath is also the fallback when nothing is selected, so an empty
                // picker starts a one-litre calibration.
                if (SyringeModes.GetSelectedItemValueOrDefault(PeldeTixDeviceSyringeMode.OneLitreTenBreath) == PeldeTixDeviceSyringeMode.OneLitreTenBreath)
                {
                    handler.BeginOneLitreSyringeCalibration();
                }
                else
                {
                    handler.BeginThreeLitreSyringeCalibration();
                }

                // The float goal volume is compared with 1 within double.Epsilon. A goal of 1.0
                // gives "litre", and 3.0 gives "Goal: N breaths, 3 litres", with the volume
                // rounded to one decimal.
                var volumeUnit = Math.Abs(handler.SyringeGoalVolume - 1f) < double.Epsilon ? "litre" : "litres";
                GoalString = string.Format("Goal: {0} breaths, {1} {2}", handler.SyringeBreathCount, Math.Round((double)handler.SyringeGoalVolume, 1), volumeUnit);
            }

            // An immediate refresh lets BeginCalibration either move on to Calibrating or
            // re-request recalibration without waiting for the next device update.
            UpdateVO2DeviceStatus();
        }

        private void OnRestartCalibrationCommand()
        {
            if (IsDisposed)
            {
                return;
            }

            if (CheckedDeviceHandlerValid is IPeldeTixHandler handler)
            {
                // No handler call is made here. Because Settings is sticky in
                // UpdateVO2DeviceStatus, the page stays there until Start is pressed again.
                SetCalibrationState(FlowCalibrationStates.Settings);
                DisposeUtil.SafeDispose(_metronomeTimer);
            }

            UpdateVO2DeviceStatus();
        }

        private void OnSkipCalibrationCommand()
        {
            // Moves on without calibrating and without checking Next's visibility.
            GoNext();
        }

        private void Beep()
        {
            // A beep is dropped while the previous one still plays, so beeps never overlap;
            // Seek(0) rewinds the clip before each play.
            if (_metronomeBeepAudio != null && !_metronomeBeepAudio.IsPlaying)
            {
                _metronomeBeepAudio.Seek(0);
                _metronomeBeepAudio.Play();
            }
        }

        private void Beep2()
        {
            if(_metronomeBeepAudio2 != null && !_metronomeBeepAudio2.IsPlaying)
            {
                _metronomeBeepAudio2.Seek(0);
                _metronomeBeepAudio2.Play();
            }
        }

        private void SetupMetronomeBeepAudio()
        {
            // Audio is loaded once per page instance, and this guard checks only the first player.
            if (_metronomeBeepAudio != null)
            {
                return;
            }

            try
            {
                var stream = ResourceHelper.LoadResourceStream(ResourceHelper.ResourceType.Sound, "metronome_beep.mp3");
                _metronomeBeepAudio         = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                _metronomeBeepAudio.Load(stream);
                _metronomeBeepAudio.Loop    = false;
                _metronomeBeepAudio.Volume  = 1.0f;
                stream                      = ResourceHelper.LoadResourceStream(ResourceHelper.ResourceType.Sound, "metronome_beep2.mp3");
                _metronomeBeepAudio2        = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                _metronomeBeepAudio2.Load(stream);
                _metronomeBeepAudio2.Loop   = false;
                _metronomeBeepAudio2.Volume = 1.0f;
            }
            catch (Exception e)
            {
                // A failure is only logged, and the metronome still runs, silently for any player
                // that is missing.
                Log.Error("failed to load audio file", e);
            }
        }

        private void BeginMetronome()
        {
            var handler = CheckedDeviceHandlerValid;
            if(handler == null)
            {
                return;
            }
            // The animation is shortened by 100 ms while the timer period adds it back, so each
            // tick comes 100 ms after the animation length.
            const int timerResetPadding = 100;

            // Resting at 15 bpm gives 2000 ms, so AnimationTime is 1900 and the timer period is
            // 2000 ms. Small, Medium and other sizes at 30 bpm give 1000, so AnimationTime is 900.
            // Large and ExtraLarge at 40 bpm give 750, so AnimationTime is 650.
            switch(handler.VenturiSize)
            {
                case VO2VenturiSize.Resting:
                    AnimationTime = BPMToProgressAnimationTime(15) - timerResetPadding;
                    break;

                case VO2VenturiSize.Small:
                case VO2VenturiSize.Medium:
                    AnimationTime =  BPMToProgressAnimationTime(30) - timerResetPadding;
                    break;

                case VO2VenturiSize.Large:
                case VO2VenturiSize.ExtraLarge:
                    AnimationTime =  BPMToProgressAnimationTime(40) - timerResetPadding;
                    break;
                default:
                    AnimationTime =  BPMToProgressAnimationTime(30) - timerResetPadding;
                    break;

            }

            // Progress starts at 1, so the first tick takes the else branch: it plays Beep2, sets
            // Progress to 0 and turns the bar green.
            Progress = 1;

            // A live timer is reused, so its period stays at the value computed when it was
            // created, even if the venturi size has changed since.
            if (_metronomeTimer == null || _metronomeTimer.IsDisposed)
            {
                DisposeUtil.SafeDispose(_metronomeTimer);
                _metronomeTimer = new DeviceTimer("metronome", new TimeSpan(0, 0, 0, 0, AnimationTime + timerResetPadding), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (MathUtil.IsDoubleZero(Progress))
                        {
                            Beep();
                            Progress = 1;
                            ProgressColor = Themes.Theme.VmColor;
                        }
                        else
                        {
                            Beep2();
                            Progress = 0;
                            ProgressColor = Color.Green;
                        }
                    });
                    // The UI toggle is posted before this check. The tick's result then depends on
                    // whether a device handler is still valid.
                    return CheckedDeviceHandlerValid != null;
                });
            }
        }

        /// <summary>
        /// One beat lasts 60/bpm seconds, and this returns half of it in milliseconds. For example,
        /// 30 bpm gives 1/0.5 × 0.5 × 1000 = 1000 ms, so each beat has two ticks, each with its own
        /// beep.
        /// </summary>
        int BPMToProgressAnimationTime(int bpm)
        {
            var timeInSec = bpm / 60.0;
            var animationTimeMs = (int)Math.Round(1 / timeInSec * 0.5 * 1000);
            return animationTimeMs;
        }

        /// <summary>
        /// Releases the timer and both audio players, which HideAsyc leaves alive.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            DisposeUtil.SafeDispose(_metronomeTimer);
            DisposeUtil.SafeDispose(_metronomeBeepAudio);
            DisposeUtil.SafeDispose(_metronomeBeepAudio2);
        }
    }
}
