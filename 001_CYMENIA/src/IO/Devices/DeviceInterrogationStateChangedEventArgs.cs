/*
 * Event data for an interrogation state change, carrying the new and old DeviceInterrogationState;
 * the constructor takes the new one first.
 */
namespace CYMENIA.IO.Devices
{
    public class DeviceInterrogationStateChangedEventArgs : DeviceEventArgs
    {
        public DeviceInterrogationState NewState { get; }
        public DeviceInterrogationState OldState { get; }

        public DeviceInterrogationStateChangedEventArgs(IDevice device, DeviceInterrogationState newState, DeviceInterrogationState oldState)
            : base(device)
        {
            NewState = newState;
            OldState = oldState;
        }
    }
}
