/*
 * Event data for a device whose information was replaced, carrying the new and old
 * DeviceInformation; the constructor takes the new one before the old.
 */
namespace CYMENIA.IO.Devices
{
    public class DeviceInformationChangedEventArgs : DeviceEventArgs
    {
        public DeviceInformation NewInformation { get; }
        public DeviceInformation OldInformation { get; }

        public DeviceInformationChangedEventArgs(IDevice device, DeviceInformation newInformation, DeviceInformation oldInformation)
            : base(device)
        {
            NewInformation = newInformation;
            OldInformation = oldInformation;
        }
    }
}
