/*
 * Binds an on/off toggle to a device service's Enabled flag.
 */
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoServiceViewCell : ViewCell
    {
        public MoreInfoServiceViewCell()
        {
            InitializeComponent();
        }
    }

    public class MoreInfoServiceViewCellModel : ViewModel<CYMENIA.IO.Devices.IDeviceServiceHandler>
    {
        public MoreInfoServiceViewCellModel(CYMENIA.IO.Devices.IDeviceServiceHandler service)
            : base(service)
        {
            // This is set through the field, so construction raises no change and writes nothing
            // to the service.
            _toggleSwitchValue = service.Enabled;
        }

        bool _toggleSwitchValue;

        public IBaseCommand ToggleSwitchCommand { get; }

        public bool ToggleSwitchValue
        {
            get => _toggleSwitchValue;
            set
            {
                // On a real change, automatic channel switching is turned off for Bluetooth
                // devices before the service is enabled or disabled.
                if (SetProperty(ref _toggleSwitchValue, value))
                {
                    if (Model.Device is CYMENIA.IO.Devices.IBluetoothDevice bluetoothDevice)
                    {
                        bluetoothDevice.AllowAutoMeasurementChannelChange = false;
                    }

                    Model.Enabled = value;
                }
            }
        }
    }
}
