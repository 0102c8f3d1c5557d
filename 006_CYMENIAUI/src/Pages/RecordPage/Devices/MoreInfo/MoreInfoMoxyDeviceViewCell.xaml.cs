/*
 * Binds a switch to the InterpretAsMoxy flag in a device's SpeedCadenceSettings. The model reads
 * the flag at construction and writes it back only when the user changes the switch.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.SpeedCadence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoMoxyDeviceViewCell : Xamarin.Forms.ViewCell
    {
        public MoreInfoMoxyDeviceViewCell(MoreInfoMoxyDeviceViewCellModel model)
        {
            InitializeComponent();
            BindingContext = model;
        }
    }

    public class MoreInfoMoxyDeviceViewCellModel : BaseObservableObject
    {
        public MoreInfoMoxyDeviceViewCellModel(IDevice device)
        {
            Device = device;
            // Seeds the backing field through the property. The nested check in the setter then
            // finds the stored value equal, so construction causes no write.
            ToggleSwitchValue = Device.GetSettings<SpeedCadenceSettings>().InterpretAsMoxy;
        }

        public IDevice Device { get; private set; }

        private bool _toggleSwitchValue;
        public bool ToggleSwitchValue
        {
            get => _toggleSwitchValue;
            set
            {
                if (SetProperty(ref _toggleSwitchValue, value))
                {
                    var settings = Device.GetSettings<SpeedCadenceSettings>();

                    // Skips SetSettings when the stored flag already equals the new switch value.
                    if (settings.InterpretAsMoxy != value)
                    {
                        settings.InterpretAsMoxy = value;
                        Device.SetSettings(settings);
                    }
                }
            }
        }
    }
}
