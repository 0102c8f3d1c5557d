/*
 * Shows a device's speed and cadence recording options through a model that mirrors two flags from
 * the device's SpeedCadenceSettings. The model copies both flags once, when it is built. Each
 * setter then reads the current settings from the device again, changes only its own flag and
 * writes the whole object back. So the other flag comes from the device, not from the model's
 * copy.
 */
using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoSpeedCadenceViewCell : ViewCell
    {
        public MoreInfoSpeedCadenceViewCell(IDevice device)
        {
            InitializeComponent();
            // The cell's bindings resolve against this model, which is built for each cell from
            // the device passed in.
            BindingContext = new MoreInfoSpeedCadenceViewCellModel(device);
        }
    }

    public class MoreInfoSpeedCadenceViewCellModel : BaseObservableObject
    {
        private IDevice _device;

        private bool _recordCadence;
        private bool _recordSpeed;

        public MoreInfoSpeedCadenceViewCellModel(IDevice device)
        {
            _device = device;

            var settings = _device.GetSettings<SpeedCadenceSettings>();
            // The flags are read only here, so the model does not see later changes made to the
            // device settings elsewhere.
            _recordCadence = settings.RecordCadence;
            _recordSpeed = settings.RecordSpeed;
        }

        public bool RecordCadenceValue
        {
            get
            {
                return _recordCadence;
            }
            set
            {
                // The device settings are fetched and saved only when SetProperty returns true.
                if (SetProperty(ref _recordCadence, value))
                {
                    var settings = _device.GetSettings<SpeedCadenceSettings>();
                    settings.RecordCadence = value;
                    _device.SetSettings(settings);
                }
            }
        }

        public bool RecordSpeedValue
        {
            get
            {
                return _recordSpeed;
            }
            set
            {
                // Works the same way as RecordCadenceValue, but for the speed flag.
                if (SetProperty(ref _recordSpeed, value))
                {
                    var settings = _device.GetSettings<SpeedCadenceSettings>();
                    settings.RecordSpeed = value;
                    _device.SetSettings(settings);
                }
            }
        }
    }
}
