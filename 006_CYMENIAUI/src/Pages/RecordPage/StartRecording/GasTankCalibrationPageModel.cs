/*
 * Drives the gas tank calibration step of the start-recording wizard from the connected VO2 device
 * handler's flags and state. ShowAsync picks the first state from IsTankCalibrated, loads the tank
 * gas percentages from configuration, subscribes to VO2TankCalibrationEvent and keeps the screen
 * on; HideAsyc undoes the subscription and the screen setting. UpdateVO2DeviceStatus is the one
 * place that turns device data into bound properties and into the next TankCalibrationStates
 * value, and it runs on each event and after each command. The start command moves to
 * BeginCalibration, which builds a DeviceTimer with a two-second span whose callback calls
 * RequestTankValues on the handler.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Util;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Controls.Wizard;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Util;
using CYMENIA.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class GasTankCalibrationPageModel : BaseStartRecordingPageModel
    {
        /// <summary>
        /// Created on the first move to BeginCalibration; later state changes leave it alone, and
        /// only OnDispose disposes it.
        /// </summary>
        private DeviceTimer _updateTimer;
        private TankCalibrationStates _calibrationState;
        private float _co2Percentage;
        private float _o2Percentage;
        private int _tankPressure;
        private string _tankState;
        private bool _isCalibrationReady;
        private bool _isCalibrationInProgress;
        private bool _isCalibrationComplete;
        private string _calibrationPercentString;
        /// <summary>
        /// True while the user is back at the settings view; it masks the handler's calibrated and
        /// calibrating flags so the page reads as Ready even when the device still reports a
        /// finished calibration.
        /// </summary>
        private bool _isCalibrationWaitingToRestart;

        public GasTankCalibrationPageModel()
            : base("Tank Calibration")
        {
            StartCalibrationCommand = new BaseCommand(OnStartCalibrationCommand);
            RestartCalibrationCommand = new BaseCommand(OnRestartCalibrationCommand);
            SkipCalibrationCommand = new BaseCommand(OnSkipCalibrationCommand);
        }

        public override bool RequiresVO2Device => true;

        /// <summary>
        /// Returns true only when the base check passes and a connected VO2 device exists that
        /// reports gas tank calibration support.
        /// </summary>
        public override async Task<bool> PrepareToShowAsync(WizardViewModel wizardViewModel)
        {
            if (!await base.PrepareToShowAsync(wizardViewModel))
            {
                return false;
            }

            var device = GetConnectedVO2Device();
            if (device == null)
            {
                return false;
            }

            if (!device.SupportsGasTankCalibration())
            {
                return false;
            }

            return true;
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            var deviceHandler = CheckedDeviceHandlerValid;
            if (deviceHandler != null)
            {
                // A device that already holds a tank calibration starts at CompleteCalibration,
                // which shows Next; otherwise the page starts on the settings view.
                if (deviceHandler.IsTankCalibrated)
                {
                    SetCalibrationState(TankCalibrationStates.CompleteCalibration);
                }
                else
                {
                    SetCalibrationState(TankCalibrationStates.Settings);
                }
            }
            UpdateVO2DeviceStatus();

            var config = ConfigurationManager.Current;
            // Loaded after the state is set; these are the values the settings view edits and the
            // start command writes back.
            O2Percentage = (float)config.TankO2Percentage;
            CO2Percentage = (float)config.TankCO2Percentage;

            // Events may arrive off the UI thread; UpdateVO2DeviceStatus moves itself onto the
            // main thread before touching properties.
            MessageHelper.Subscribe<VO2TankCalibrationEvent>(this, (sender, message) => { UpdateVO2DeviceStatus(); });

            DeviceDisplay.KeepScreenOn = true;
        }

        public override async Task HideAsyc()
        {
            var deviceHandler = CheckedDeviceHandlerValid;
            // The device-side reset is tried only on a handler that is not disposed and has a
            // connected device, and it runs before base.HideAsyc.
            if (deviceHandler != null && !deviceHandler.IsDisposed)
            {
                var device = deviceHandler.Device;
                if (device != null && device.IsConnected)
                {
                    deviceHandler.EnsureNotStuckInTankCalibrationState();
                }
            }

            await base.HideAsyc();

            MessageHelper.Unsubscribe<VO2TankCalibrationEvent>(this);

            DeviceDisplay.KeepScreenOn = false;
        }

        public IBaseCommand RestartCalibrationCommand { get; }

        public IBaseCommand StartCalibrationCommand { get; }

        public IBaseCommand SkipCalibrationCommand { get; }

        public TankCalibrationStates State
        {
            get => _calibrationState;
            set => SetProperty(ref _calibrationState, value);
        }

        public float O2Percentage
        {
            get => _o2Percentage;
            set => SetProperty(ref _o2Percentage, value);
        }

        public float CO2Percentage
        {
            get => _co2Percentage;
            set => SetProperty(ref _co2Percentage, value);
        }

        public int TankPressure
        {
            get => _tankPressure;
            set => SetProperty(ref _tankPressure, value);
        }

        public string TankState
        {
            get => _tankState;
            set => SetProperty(ref _tankState, value);
        }

        public bool IsCalibrationReady
        {
            get => _isCalibrationReady;
            set => SetProperty(ref _isCalibrationReady, value);
        }

        public bool IsCalibrationInProgress
        {
            get => _isCalibrationInProgress;
            set => SetProperty(ref _isCalibrationInProgress, value);
        }
        
        public bool IsCalibrationComplete
        {
            get => _isCalibrationComplete;
            set => SetProperty(ref _isCalibrationComplete, value);
        }

        public string CalibrationPercentString
        {
            get => _calibrationPercentString;
            set => SetProperty(ref _calibrationPercentString, value);
        }

        public bool IsCalibrationWaitingToRestart
        {
            get => _isCalibrationWaitingToRestart;
            set => SetProperty(ref _isCalibrationWaitingToRestart, value);
        }

        /// <summary>
        /// Recomputes the bound flags first, then the page state. The flags use
        /// IsCalibrationWaitingToRestart as it stands on entry, so a change made by
        /// SetCalibrationState below shows in the flags only on the next pass. Example: after
        /// Restart, waiting is true, so Complete and InProgress are false and Ready is true
        /// although the device is still calibrated.
        /// </summary>
        protected override void UpdateVO2DeviceStatus()
        {
            if (IsDisposed)
            {
                return;
            }
            // Re-posts the whole method to the main thread and returns, so property changes are
            // only raised there.
            if (!ThreadHelper.IsOnMainThread)
            {
                ThreadHelper.RunOnMainThread(UpdateVO2DeviceStatus);
                return;
            }

            var deviceHandler = CheckedDeviceHandlerValid;
            if (deviceHandler == null)
            {
                return;
            }

            IsCalibrationComplete = !IsCalibrationWaitingToRestart && deviceHandler.IsTankCalibrated;

            IsCalibrationInProgress = !IsCalibrationWaitingToRestart && deviceHandler.IsCalibratingTank;

            IsCalibrationReady = !IsCalibrationInProgress && !IsCalibrationComplete;

            // Cleared on every pass; only the Calibrating branch refills it, so the progress text
            // disappears in every other state.
            CalibrationPercentString = "";

            // Settings does not follow the device flags: once there, only a command or ShowAsync
            // moves the page on. Reapplying it also re-sets the Skip label, the hidden Next and
            // the waiting flag.
            if (State == TankCalibrationStates.Settings)
            {
                SetCalibrationState(TankCalibrationStates.Settings);
            }
            else if (State == TankCalibrationStates.BeginCalibration)
            {
                // BeginCalibration holds until the handler reports the CalibrateTank device state,
                // so the flag-based branches below cannot send the page back to Settings before
                // the device has reacted to BeginTankCalibration.
                PeldeTixDeviceState deviceState = deviceHandler.State;
                if (deviceState == PeldeTixDeviceState.CalibrateTank)
                {
                    // ok, we are now in tank calibrate mode, the VO2 should be transitioning to calibrating...
                    SetCalibrationState(TankCalibrationStates.Calibrating);
                }
                else
                {
                    SetCalibrationState(TankCalibrationStates.BeginCalibration);
                }
            }
            else if (deviceHandler.IsTankCalibrated)
            {
                // From Calibrating or CompleteCalibration the device flags decide: calibrated
                // takes priority over calibrating, and when neither is set the page drops back to
                // Settings.
                SetCalibrationState(TankCalibrationStates.CompleteCalibration);
            }
            else if (deviceHandler.IsCalibratingTank)
            {
                SetCalibrationState(TankCalibrationStates.Calibrating);

                // Clamps the handler's reading into 0..65535 before the cast so negative or
                // oversized values cannot wrap, then scales linearly so 65535 maps to 400.
                // Example: raw 32768 gives 400/65535*32768 ≈ 200.003, truncated to 200.
                ushort tankPressureRaw = (ushort)Math.Min(Math.Max(deviceHandler.TankPressure, 0), ushort.MaxValue);
                var tankPressure = ((double)400 / ushort.MaxValue) * tankPressureRaw;
                TankPressure = (int)tankPressure;

                var state = deviceHandler.TankState;
                switch (state)
                {
                    // None and AwaitingGas share the Waiting text; any state not listed gets an
                    // empty string.
                    case TankCalibrationState.None:
                    case TankCalibrationState.AwaitingGas:
                        TankState = "Waiting";
                        break;
                    case TankCalibrationState.UnderPressure:
                        TankState = "Increase";
                        break;
                    case TankCalibrationState.WithinRange:
                        TankState = "Hold";
                        break;
                    case TankCalibrationState.OverPressure:
                        TankState = "Decrease";
                        break;
                    case TankCalibrationState.FlowFinished:
                        TankState = "Complete";
                        break;
                    default:
                        TankState = "";
                        break;
                }

                CalibrationPercentString = deviceHandler.GetAmbientGasCalibrationProgressString();
            }
            else
            {
                SetCalibrationState(TankCalibrationStates.Settings);
            }
        }

        /// <summary>
        /// Sets State and the wizard controls that go with it. Settings relabels Next as Skip but
        /// hides it, and CompleteCalibration shows Next. BeginCalibration is the only case that
        /// starts the update timer, and StartUpdateTimer does nothing when a live timer already
        /// exists.
        /// </summary>
        private void SetCalibrationState(TankCalibrationStates state)
        {
            State = state;
            switch (state)
            {
                case TankCalibrationStates.Settings:
                    NextLabel = @"Skip";
                    IsNextVisible = false;
                    IsCalibrationWaitingToRestart = true;
                    break;

                case TankCalibrationStates.BeginCalibration:
                    StartUpdateTimer();
                    IsCalibrationWaitingToRestart = false;
                    break;

                case TankCalibrationStates.Calibrating:
                    IsCalibrationWaitingToRestart = false;
                    break;

                case TankCalibrationStates.CompleteCalibration:
                    NextLabel = @"Next";
                    IsNextVisible = true;
                    IsCalibrationWaitingToRestart = false;
                    break;
            }
        }

        private void OnStartCalibrationCommand()
        {
            if (IsDisposed)
            {
                return;
            }

            var deviceHandler = CheckedDeviceHandlerValid;
            if (deviceHandler != null)
            {
                // The state moves to BeginCalibration before the device call, so events raised
                // after BeginTankCalibration reach the waiting branch rather than staying in the
                // Settings branch.
                SetCalibrationState(TankCalibrationStates.BeginCalibration);
                var config = ConfigurationManager.Current;
                // Both percentages pass through MathUtil.Clamp with bounds 1 and 100 and are
                // written to configuration first, so the device receives the stored values.
                config.TankO2Percentage = MathUtil.Clamp(1f, O2Percentage, 100f);
                config.TankCO2Percentage = MathUtil.Clamp(1f, CO2Percentage, 100f);
                // The save is not awaited; the device call goes ahead whether the save has
                // finished or failed.
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
                deviceHandler.BeginTankCalibration(config.TankO2Percentage, config.TankCO2Percentage);
            }

            UpdateVO2DeviceStatus();
        }

        private void OnRestartCalibrationCommand()
        {
            if (IsDisposed)
            {
                return;
            }

            var deviceHandler = CheckedDeviceHandlerValid;
            if (deviceHandler != null)
            {
                // Resets the device side, then Settings sets IsCalibrationWaitingToRestart, so the
                // refresh just after already reads a still-calibrated device as Ready.
                deviceHandler.EnsureNotStuckInTankCalibrationState();
                SetCalibrationState(TankCalibrationStates.Settings);
            }

            UpdateVO2DeviceStatus();
        }

        private void OnSkipCalibrationCommand()
        {
            // Advances the wizard without checking or touching the device.
            GoNext();
        }

        private void StartUpdateTimer()
        {
            var deviceHandler = CheckedDeviceHandlerValid;
            if (deviceHandler == null)
            {
                return;
            }

            // A new timer is built only when none exists or the old one was disposed, so the
            // repeated BeginCalibration passes from UpdateVO2DeviceStatus do not stack timers.
            if (_updateTimer == null || _updateTimer.IsDisposed)
            {
                DisposeUtil.SafeDispose(_updateTimer);
                _updateTimer = new DeviceTimer("tank update",
                    TimeSpan.FromSeconds(2),
                    () =>
                    {
                        // The callback re-reads the handler on each call and returns false without
                        // a request once it is no longer valid.
                        var d = CheckedDeviceHandlerValid;
                        if (d == null)
                        {
                            return false;
                        }

                        d.RequestTankValues();
                        return true;
                    });
            }
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            DisposeUtil.SafeDispose(_updateTimer);
        }
    }
}
