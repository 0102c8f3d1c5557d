/*
 * Drives the wizard page that runs an automatic ambient-gas calibration on the connected VO2
 * device. The page is offered only when the base checks find a connected handler and that handler
 * supports automatic ambient calibration. Showing it attaches the base's device events and this
 * page's calibration message, and both funnel into UpdateVO2DeviceStatus, which maps the handler's
 * calibrated and calibrating flags onto the bound properties. The Start command only sends the
 * recalibration request, and progress and results reach the page through later status refreshes.
 * Hiding the page removes the message subscription and the screen keep-awake.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using Xamarin.Essentials;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class AutomaticAmbientGasCalibrationVmProPageModel : BaseStartRecordingPageModel
    {
        /// <summary>
        /// Both instruction texts are bindable and settable; the second is shown only when it is
        /// non-empty, as worked out in UpdateUserPieceSize.
        /// </summary>
        private string _calibrationInstruction1 =
            "Place your analyzer on a flat surface and press Start.\n\nThe internal pump will activate and measure the oxygen concentration in your environment. Calibration should take 2 minutes.";
        private string _calibrationInstruction2 = "Do not wear the analyzer or breath through the analyzer during this process.";
        private bool _doShowCalibrationInstruction2;
        /// <summary>
        /// Ready is derived from the other two flags and is true only when the device is neither
        /// calibrating nor calibrated.
        /// </summary>
        private bool _isCalibrationReady;
        private bool _isCalibrationInProgress;

        private bool _isCalibrationComplete;
        private bool _showCalibrationWarning;
        private string _calibrationMetricsText;
        private string _calibrationMetricsVoltageText;
        private string _calibrationPercentString;
        
        public AutomaticAmbientGasCalibrationVmProPageModel()
            : base("Ambient Gas Calibration")
        {
            // Until calibration completes the forward button reads Skip, so the user can move on
            // without calibrating; UpdateVO2DeviceStatus switches it to Next on completion.
            NextLabel = "Skip";
            IsNextVisible = true;
            
            StartCalibrationCommand = new BaseCommand(OnStartCalibration);
        }

        public override bool RequiresVO2Device => true;
        
        public override async Task<bool> PrepareToShowAsync(Controls.Wizard.ViewModels.WizardViewModel wizardViewModel)
        {
            bool shown = await base.PrepareToShowAsync(wizardViewModel);
            if (!shown)
            {
                return false;
            }

            var handler = GetConnectedVO2Device();
            // The base check already rejects a missing device because RequiresVO2Device is true;
            // this adds the feature check, so devices without automatic ambient calibration never
            // get this page.
            if (handler == null || !handler.SupportsAutomaticAmbientGasCalibration())
            {
                return false;
            }
            return true;
        }
        
        public IBaseCommand StartCalibrationCommand { get; }

        public override async Task ShowAsync()
        {
            // The base call must run first because it attaches the device handler that
            // CheckedDeviceHandlerValid reads in the refresh below; refreshing earlier would find
            // no handler and return without updating anything.
            await base.ShowAsync();
            
            UpdateUserPieceSize();
            UpdateVO2DeviceStatus();
            // Calibration events sent through MessageHelper trigger a refresh in addition to the
            // device events hooked by the base; the subscription is keyed on this instance so
            // HideAsyc can remove it.
            MessageHelper.Subscribe<VO2GasCalibrationEvent>(this, (sender, message) => UpdateVO2DeviceStatus());

            // The screen stays awake while the page is visible because the calibration runs for
            // about two minutes without user input.
            DeviceDisplay.KeepScreenOn = true;
        }

        public override async Task HideAsyc()
        {
            await base.HideAsyc();
            
            MessageHelper.Unsubscribe<VO2GasCalibrationEvent>(this);
            DeviceDisplay.KeepScreenOn = false;
        }

        private void OnStartCalibration()
        {
            // Nothing is sent when the handler is gone, disposed or disconnected; the page's state
            // changes only when the device later reports back.
            var device = CheckedDeviceHandlerValid;
            if (device == null)
            {
                return;
            }

            device.RequestAmbientGasRecalibration();
        }
        
        private void UpdateUserPieceSize()
        {
            var configuration = ConfigurationManager.Current;
            if (configuration != null)
            {
                var venturiSize = configuration.VenturiSize;
            }

            // Instruction two is shown exactly when its text is non-empty, so clearing
            // CalibrationInstruction2 hides it on the next show.
            DoShowCalibrationInstruction2 =
                !String.IsNullOrEmpty(CalibrationInstruction2);
        }
        
        protected override void UpdateVO2DeviceStatus()
        {
            var device = CheckedDeviceHandlerValid;
            if (device == null)
            {
                return;
            }

            IsCalibrationComplete = device.IsAmbientGasCalibrated;
            IsCalibrationInProgress = device.IsCalibratingAmbientGas;
            // Example: calibrating true and calibrated false gives in-progress true and ready
            // false; both false gives ready true.
            IsCalibrationReady = !IsCalibrationInProgress && !IsCalibrationComplete;

            if (IsCalibrationComplete)
            {
                NextLabel = "Next";
                
                CalibrationPercentString = "";
                
                CalibrationMetricsText = "";
                CalibrationMetricsVoltageText = "";

                // Metrics can be absent even after calibration completes; then no warning is
                // raised and both metrics texts stay empty.
                var metrics = device.GasCalibrationMetrics;
                if (metrics != null)
                {
                    // Any validation result other than Good raises the warning.
                    var result = GasCalibration.Validate(metrics.Value);
                    if (result != GasCalibration.ValidationResult.Good)
                    {
                        ShowCalibrationWarning = true;
                    }
                    else
                    {
                        ShowCalibrationWarning = false;
                    }

                    // Values use the 0.# format with one optional decimal: a pressure of 1013.25
                    // shows as 1013.3 and a temperature of 20 shows as 20.
                    CalibrationMetricsText = $"device: {device.Device.Information.SerialNumber} " +
                                             $"adc: {metrics.Value.AdcValue:0.#} " +
                                             $"pressure: {metrics.Value.Pressure:0.#} " +
                                             $"temp: {metrics.Value.Temperature:0.#} " +
                                             $"humidity: {metrics.Value.Humidity:0.#}";
                    
                    // The millivolt value comes from the same ADC reading through O2SensorHelper,
                    // which also takes the device version.
                    CalibrationMetricsVoltageText = $"Voltage: {O2SensorHelper.GetVoltageFromAdc(metrics.Value.AdcValue, device.DeviceVersion):0.#} mV";
                }
                else
                {
                    ShowCalibrationWarning = false;
                }
            }
            else
            {
                NextLabel = "Skip";

                // While calibration is not complete, the device supplies the progress text, and
                // any metrics or warning from an earlier run are cleared.
                CalibrationPercentString = device.GetAmbientGasCalibrationProgressString();
                
                ShowCalibrationWarning = false;

                CalibrationMetricsText = "";
                CalibrationMetricsVoltageText = "";
            }
        }
        
        public string CalibrationInstruction1
        {
            get => _calibrationInstruction1;
            set => SetProperty(ref _calibrationInstruction1, value);
        }
        
        public string CalibrationInstruction2
        {
            get => _calibrationInstruction2;
            set => SetProperty(ref _calibrationInstruction2, value);
        }
        
        public bool DoShowCalibrationInstruction2
        {
            get => _doShowCalibrationInstruction2;
            set => SetProperty(ref _doShowCalibrationInstruction2, value);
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
        
        public bool ShowCalibrationWarning
        {
            get => _showCalibrationWarning;
            set => SetProperty(ref _showCalibrationWarning, value);
        }
        
        public string CalibrationMetricsText
        {
            get => _calibrationMetricsText;
            set => SetProperty(ref _calibrationMetricsText, value);
        }
        
        public string CalibrationMetricsVoltageText
        {
            get => _calibrationMetricsVoltageText;
            set => SetProperty(ref _calibrationMetricsVoltageText, value);
        }
        
        public string CalibrationPercentString
        {
            get => _calibrationPercentString;
            set => SetProperty(ref _calibrationPercentString, value);
        }

        protected override string TranslateVO2DeviceErrorCode(int errorCode)
        {
            // The base page trims the returned description and feeds it to its throttled error
            // stream; an empty result means no error is shown.
            return DeviceErrorToString.GetErrorDescriptionWithoutNewline(errorCode);
        }
    }
}
