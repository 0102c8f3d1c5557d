/*
 * Holds a device service's measurement channel for display and applies user changes to the
 * service.
 */
using CYMENIA.IO.Devices;
using CYMENIA.UI.ViewModels;
using CYMENIA.Common.Data;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoServiceChannelViewCellModel : ViewModel<IDeviceServiceHandler>
    {
        MeasurementChannel _channel;

        public MoreInfoServiceChannelViewCellModel(IDeviceServiceHandler service) : base(service)
        {
            Value = service.MeasurementChannel;
        }

        public MeasurementChannel Value
        {
            get => _channel;
            set
            {
                if (_channel != value)
                {
                    SetProperty(ref _channel, value);
                }
            }
        }

        /// <summary>
        /// Only a real change acts: Value is updated and notifies,
        /// AllowAutoMeasurementChannelChange is turned off on Bluetooth devices, then the handler's
        /// channel is set. Switching from A to B writes once; picking A again does nothing.
        /// </summary>
        public void SetValue(MeasurementChannel value)
        {
            if (Value != value)
            {
                Value = value;
                if (Model.Device is IBluetoothDevice device)
                {
                    device.AllowAutoMeasurementChannelChange = false;
                }
                Model.MeasurementChannel = Value;
            }
        }
    }
}
