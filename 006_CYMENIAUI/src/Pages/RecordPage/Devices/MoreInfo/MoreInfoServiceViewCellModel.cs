/*
 * Mirrors a device service's Enabled flag for a toggle switch and pushes user changes back to the
 * service.
 */
using CYMENIA.IO.Devices;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Util;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoServiceViewCellModel : ViewModel<IDeviceServiceHandler>
    {
        bool _toggleSwitchValue;

        public MoreInfoServiceViewCellModel(IDeviceServiceHandler service) : base(service)
        {
            // Set on the field directly, so no notification fires and the service is not written
            // during construction.
            _toggleSwitchValue = service.Enabled;
        }

        public IBaseCommand ToggleSwitchCommand { get; }

        public bool ToggleSwitchValue
        {
            get => _toggleSwitchValue;
            set
            {
                // SetProperty returns true only on a change, so setting the same value again
                // leaves the device untouched.
                if (SetProperty(ref _toggleSwitchValue, value))
                {
                    if (Model.Device is IBluetoothDevice device)
                    {
                        device.AllowAutoMeasurementChannelChange = false;
                    }
                    Model.Enabled = value;
                }
            }
        }
    }
}
