/*
 * Keeps the "record" choices of a fitness machine in step with that device's stored
 * FitnessMachineSettings and lists the measurements the handler can deliver. The constructor
 * copies the four flags from the settings once. After that, each bound property only changes its
 * own field and writes back through the device. Nothing listens for settings changes made
 * elsewhere, so the cached flags reflect the state at construction time.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    /// <summary>
    /// View model for a fitness machine's settings cell, built on ViewModel over the handler that
    /// the page passes in.
    /// </summary>
    public class MoreInfoFitnessMachineViewCellModel : ViewModel<IFitnessMachineHandler>
    {
        private IFitnessMachineHandler _service;

        private bool _recordPower;
        private bool _recordCadence;
        private bool _recordSpeed;
        private bool _recordIncline;

        public MoreInfoFitnessMachineViewCellModel(IFitnessMachineHandler service) : base(service)
        {
            _service = service;
            // Read once here to seed the bound fields; the setters below fetch the settings again
            // rather than reusing this instance.
            var settings = _service.Device.GetSettings<FitnessMachineSettings>();
            _recordPower = settings.RecordPower;
            _recordCadence = settings.RecordCadence;
            _recordSpeed = settings.RecordSpeed;
            _recordIncline = settings.RecordInclination;
        }

        public string MeasurementDetails
        {
            get
            {
                // Builds the text by appending each measurement's display name followed by ", ".
                // For example, two types A and B give "Measurements: A, B, ", and no types give
                // "Measurements: ".
                var measurementText = "Measurements: ";
                foreach (var measurement in _service.AvailableMeasurementTypes)
                {
                    measurementText += measurement.DisplayName() + ", ";
                }
                return measurementText;
            }
        }

        public bool RecordPowerValue
        {
            get => _recordPower;
            set
            {
                // SetProperty returns false when the value is unchanged, so a binding that
                // re-applies the same value causes no settings write.
                if (SetProperty(ref _recordPower, value))
                {
                    // Reading fresh settings, changing one flag and saving them keeps whatever the
                    // other setters stored in the meantime.
                    var settings = _service.Device.GetSettings<FitnessMachineSettings>();
                    settings.RecordPower = value;
                    _service.Device.SetSettings(settings);
                }
            }
        }

        public bool RecordCadenceValue
        {
            get => _recordCadence;
            set
            {
                if (SetProperty(ref _recordCadence, value))
                {
                    var settings = _service.Device.GetSettings<FitnessMachineSettings>();
                    settings.RecordCadence = value;
                    _service.Device.SetSettings(settings);
                }
            }
        }

        public bool RecordSpeedValue
        {
            get => _recordSpeed;
            set
            {
                if (SetProperty(ref _recordSpeed, value))
                {
                    var settings = _service.Device.GetSettings<FitnessMachineSettings>();
                    settings.RecordSpeed = value;
                    _service.Device.SetSettings(settings);
                }
            }
        }

        public bool RecordInclineValue
        {
            get => _recordIncline;
            set
            {
                if (SetProperty(ref _recordIncline, value))
                {
                    var settings = _service.Device.GetSettings<FitnessMachineSettings>();
                    // The bound property is called Incline, but the stored setting it writes is
                    // RecordInclination.
                    settings.RecordInclination = value;
                    _service.Device.SetSettings(settings);
                }
            }
        }
    }
}
