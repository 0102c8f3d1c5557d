/*
 * Event data for a peripheral state transition, holding both the state entered and the state left,
 * plus the peripheral from the base class.
 */
namespace CYMENIA.IO.Bluetooth;

public class BluetoothPeripheralStateChangedEventArgs : BluetoothPeripheralEventArgs
{
    public BluetoothPeripheralState NewState { get; }
    public BluetoothPeripheralState OldState { get; }

    public BluetoothPeripheralStateChangedEventArgs(IBluetoothPeripheral peripheral, BluetoothPeripheralState newState, BluetoothPeripheralState oldState) : base(peripheral)
    {
        NewState = newState;
        OldState = oldState;
    }
}
