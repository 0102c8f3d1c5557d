/*
 * Event data naming one changed device value and its new value as an object, with the device
 * passed to the base class.
 */
namespace CYMENIA.IO.Devices
{
    public class DeviceValueChangedEventArgs : DeviceEventArgs
    {
        public string ValueName { get; }
        public object NewValue { get; }

        public DeviceValueChangedEventArgs(IDevice device, string name, object newValue)
            : base(device)
        {
            ValueName = name;
            NewValue = newValue;
        }
    }
}
