/*
 * Event data for a central whose state changed, carrying the new and the previous state beside the
 * central held by the base class.
 */
namespace CYMENIA.IO.Bluetooth
{
    public class BluetoothCentralStateChangedEventArgs : BluetoothCentralEventArgs
    {
        public BluetoothCentralState NewState { get; }
        public BluetoothCentralState OldState { get; }

        public BluetoothCentralStateChangedEventArgs(IBluetoothCentral central, BluetoothCentralState newState, BluetoothCentralState oldState)
            : base(central)
        {
            NewState = newState;
            OldState = oldState;
        }
    }
}
