/*
 * Binds a toggle to the InterpretAsMoxy flag in a device's SpeedCadenceSettings and writes the
 * settings back to the device when the user flips it.
 */
using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoMoxyDeviceViewCell : ViewCell
    {
        public MoreInfoMoxyDeviceViewCell(MoreInfoMoxyDeviceViewCellModel model)
        {
            InitializeComponent();

            BindingContext = model;
        }
    }

    public class MoreInfoMoxyDeviceViewCellModel : BaseObservableObject
    {
        bool _toggleSwitchValue;
        public MoreInfoMoxyDeviceViewCellModel(IDevice device)
        {
            Device = device;
            this.ToggleSwitchValue = Device.GetSettings<SpeedCadenceSettings>().InterpretAsMoxy;
        }

        public IDevice Device
        {
            get;
            private set;
        }

        public bool ToggleSwitchValue
        {
            get => _toggleSwitchValue;
            set
            {
                // Settings are written only when the value changes and also differs from the
                // stored flag. For example, the constructor's initial assignment of true over the
                // false default passes SetProperty, but it matches the stored flag, so nothing is
                // written.
                if (SetProperty(ref _toggleSwitchValue, value))
                {
                    var settings = Device.GetSettings<SpeedCadenceSettings>();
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
