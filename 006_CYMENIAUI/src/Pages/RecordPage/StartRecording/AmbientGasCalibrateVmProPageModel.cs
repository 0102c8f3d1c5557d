/*
 * Runs a wizard step that walks the user through ambient gas calibration of a connected VO2
 * analyzer and shows its progress and result. PrepareToShowAsync decides whether the step appears
 * at all, from device support, automatic calibration and an optional skip-if-done flag. ShowAsync
 * picks instruction text by the configured venturi size and reads the device state once. It then
 * subscribes to VO2GasCalibrationEvent so every event re-runs UpdateVO2DeviceStatus, and keeps the
 * screen awake. HideAsyc removes that subscription and releases the screen, so the two calls must
 * come in pairs. UpdateVO2DeviceStatus maps device state onto bindable properties and switches the
 * wizard button between "Skip" and "Next".
 */
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using CYMENIA.Common.Data;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.Util;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.Data;
using CYMENIA.Core.Message;
using CYMENIA.IO;
using CYMENIA.IO.Devices;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class AmbientGasCalibrateVmProPageModel : BaseStartRecordingPageModel
    {
        // instructions for resting methods
        // use 1 set for Calibration 1
        private string ci1Resting = "Calibrate your analyzer by breathing through it at rest. Calibration should take 2 minutes.";
        /// <summary>
        /// Chosen as the first instruction for every size other than Small, and also when no
        /// configuration is available.
        /// </summary>
        private string ci1MediumLarge = "Calibrate your analyzer by breathing through it as if you were jogging. Calibration should take 1 minute.";
        // other for Calibration 2 (only standard user piece size)
        private string _calibrationInstruction1 = "";
        /// <summary>
        /// Left empty so that, for the Small size, DoShowCalibrationInstruction2 becomes false and
        /// the second instruction is hidden.
        /// </summary>
        private string ci2Resting = "";
        private string ci2MediumLarge = "Calibration  with the Medium or Large user pieces will not work on a person at rest. At a minimum one must be breathing as if they were walking briskly.";
        private string _calibrationInstruction2 = "";
        /// <summary>
        /// Set once by the constructor and read only in PrepareToShowAsync, to leave out the step
        /// when the device already reports a completed calibration.
        /// </summary>
        private bool _skipIfComplete;

        private Color _inaleIndicatorColor;
        public Color InaleIndicatorColor
        {
            get { return _inaleIndicatorColor; }
            set { SetProperty(ref _inaleIndicatorColor, value); }
        }

        private string _breathStateText;
        public string BreathStateText
        {
            get { return _breathStateText; }
            set { SetProperty(ref _breathStateText, value); }
        }

        public string CalibrationInstruction1
        {
            get { return _calibrationInstruction1; }
            set { SetProperty(ref _calibrationInstruction1, value); }
        }

        public string CalibrationInstruction2
        {
            get { return _calibrationInstruction2; }
            set { SetProperty(ref _calibrationInstruction2, value); }
        }

        private bool _doShowCalibrationInstruction2;
        public bool DoShowCalibrationInstruction2
        {
            get
            {
                return _doShowCalibrationInstruction2;
            }
            set
            {
                SetProperty(ref _doShowCalibrationInstruction2, value);
            }
        }

        private bool _isCalibrationComplete;
        public bool IsCalibrationComplete
        {
            get { return _isCalibrationComplete; }
            set { SetProperty(ref _isCalibrationComplete, value); }
        }

        private bool _showCalibrationWarning;
        public bool ShowCalibrationWarning
        {
            get { return _showCalibrationWarning; }
            set { SetProperty(ref _showCalibrationWarning, value); }
        }

        private bool _showCalibrationReplacement;
        public bool ShowCalibrationReplacement
        {
            get { return _showCalibrationReplacement; }
            set { SetProperty(ref _showCalibrationReplacement, value); }
        }

        private string _calibrationMetricsText;
        public string CalibrationMetricsText
        {
            get { return _calibrationMetricsText; }
            set { SetProperty(ref _calibrationMetricsText, value); }
        }

        private string _calibrationMetricsVoltageText;
        public string CalibrationMetricsVoltageText
        {
            get { return _calibrationMetricsVoltageText; }
            set { SetProperty(ref _calibrationMetricsVoltageText, value); }
        }

        private string _calibrationPercentString;
        public string CalibrationPercentString
        {
            get { return _calibrationPercentString; }
            set { SetProperty(ref _calibrationPercentString, value); }
        }

        /// <summary>
        /// Opens the service web page in the system browser through OnRequestServiceCommandAsync.
        /// </summary>
        public IBaseCommand RequestServiceCommand { get; }

        public override bool RequiresVO2Device => true;

        /// <summary>
        /// The button starts as "Skip" because calibration has not yet completed.
        /// UpdateVO2DeviceStatus changes it to "Next" once the device reports a calibrated state.
        /// </summary>
        public AmbientGasCalibrateVmProPageModel(bool skipIfComplete = false) : base("Ambient Gas Calibration")
        {
            NextLabel = "Skip";
            IsNextVisible = true;
            _skipIfComplete = skipIfComplete;
            RequestServiceCommand = new AsyncCommand(OnRequestServiceCommandAsync);
        }

        public override async Task<bool> PrepareToShowAsync(WizardViewModel wizardViewModel)
        {
            // Each false return in this method declines showing the step. The base check runs
            // first, so its own conditions still apply.
            if (!(await base.PrepareToShowAsync(wizardViewModel)))
            {
                return false;
            }

            var deviceHandler = GetConnectedVO2Device();
            // The step needs a connected VO2 device whose version supports ambient gas
            // calibration. Without a device, the later checks would read a null handler.
            if (deviceHandler == null || PeldeTixDeviceVersionHelper.SupportsAmbientGasCalibration(deviceHandler.DeviceVersion) == false)
            {
                return false;
            }

            // Devices that calibrate automatically do not need this manual step, so it is left
            // out.
            if (PeldeTixDeviceVersionHelper.SupportsAutomaticAmbientGasCalibration(deviceHandler.DeviceVersion))
            {
                return false;
            }

            // With skipIfComplete set, an already calibrated device makes the step unnecessary.
            // Without the flag, the step is shown even after calibration.
            if (_skipIfComplete && deviceHandler.IsAmbientGasCalibrated)
            {
                return false;
            }

            return true;
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            UpdateUserPieceSize();

            UpdateVO2DeviceStatus();

            // Every calibration event refreshes all bound properties from the device. The
            // subscription stays active until HideAsyc unsubscribes it.
            MessageHelper.Subscribe<VO2GasCalibrationEvent>(this, (sender, message) => { UpdateVO2DeviceStatus(); });

            // The screen stays on while the step is visible, since calibration takes one to two
            // minutes of breathing through the analyzer.
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
        }

        public override async Task HideAsyc()
        {
            await base.HideAsyc();
            
            MessageHelper.Unsubscribe<VO2GasCalibrationEvent>(this);

            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
        }

        private async Task OnRequestServiceCommandAsync()
        {
            var uri = new Uri("https://service.example/product/annual-service/");

            // Any exception from opening the browser is swallowed, so a failed launch leaves the
            // page unchanged.
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(uri);
            }
            catch (Exception)
            {
            }
        }

        private void UpdateUserPieceSize()
        {
            var config = ConfigurationManager.Current;
            // With no configuration, Medium is assumed. For example, config null gives Medium, so
            // ci1MediumLarge and ci2MediumLarge are chosen and the second instruction is shown.
            var venturiSize = config == null ? VO2VenturiSize.Medium : config.VenturiSize;

            CalibrationInstruction1 = (venturiSize == VO2VenturiSize.Small) ? ci1Resting : ci1MediumLarge;
            CalibrationInstruction2 = (venturiSize == VO2VenturiSize.Small) ? ci2Resting : ci2MediumLarge;
            DoShowCalibrationInstruction2 = !string.IsNullOrEmpty(CalibrationInstruction2);
        }

        protected override void UpdateVO2DeviceStatus()
        {
            // With no valid handler, the method returns early and every displayed value keeps its
            // previous state.
            IPeldeTixHandler device = CheckedDeviceHandlerValid;
            if (device == null)
            {
                return;
            }

            InaleIndicatorColor = BreathStateHelper.GetColor(device.BreathState);
            BreathStateText = BreathStateHelper.ToUiString(device.BreathState);
            IsCalibrationComplete = device.IsAmbientGasCalibrated;

            // Progress and metrics text are cleared first. They are refilled below only when the
            // device supplies calibration metrics.
            if (IsCalibrationComplete)
            {
                NextLabel = "Next";
                CalibrationPercentString = "";
                CalibrationMetricsText = "";
                CalibrationMetricsVoltageText = "";
                // Exactly one of the three results sets both flags. A result other than Good,
                // Warning or Replace leaves the flags as they were.
                if (device.GasCalibrationMetrics != null)
                {
                    GasCalibrationMetrics metrics = (GasCalibrationMetrics)device.GasCalibrationMetrics;
                    var validationResult = GasCalibration.Validate(metrics);
                    if (validationResult == GasCalibration.ValidationResult.Good)
                    {
                        ShowCalibrationWarning = false;
                        ShowCalibrationReplacement = false;
                    }
                    if (validationResult == GasCalibration.ValidationResult.Warning)
                    {
                        ShowCalibrationWarning = true;
                        ShowCalibrationReplacement = false;
                    }
                    if (validationResult == GasCalibration.ValidationResult.Replace)
                    {
                        ShowCalibrationWarning = false;
                        ShowCalibrationReplacement = true;
                    }

                    // The "0.#" format gives at most one decimal; for example 21.0 shows as "21"
                    // and 45.67 as "45.7".
                    CalibrationMetricsText = "device: " + device.Device.Information.SerialNumber + " " +
                                             "adc: " + metrics.AdcValue.ToString("0.#") + " " +
                                             "pressure: " + metrics.Pressure.ToString("0.#") + " " +
                                             "temp: " + metrics.Temperature.ToString("0.#") + " " +
                                             "humidity: " + metrics.Humidity.ToString("0.#");
                    // The millivolt value is derived from the raw ADC reading, and the conversion
                    // also takes the device version.
                    CalibrationMetricsVoltageText = "Voltage: " + O2SensorHelper.GetVoltageFromAdc(metrics.AdcValue, device.DeviceVersion).ToString("0.#") + " mV";
                }
                else
                {
                    ShowCalibrationWarning = false;
                    ShowCalibrationReplacement = false;
                }
            }
            else
            {
                // While calibration runs, the step can still be skipped. Only the progress string
                // from the device is shown, and the warnings and metrics are hidden.
                NextLabel = "Skip";

                CalibrationPercentString = device.GetAmbientGasCalibrationProgressString();
                ShowCalibrationWarning = false;
                ShowCalibrationReplacement = false;
                CalibrationMetricsText = "";
                CalibrationMetricsVoltageText = "";
            }
        }

        protected override string TranslateVO2DeviceErrorCode(int errorCode) => DeviceErrorToString.GetErrorDescriptionWithoutNewline(errorCode);
    }
}
