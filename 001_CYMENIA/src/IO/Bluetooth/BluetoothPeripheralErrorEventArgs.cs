/*
 * Event data for a peripheral failure, carrying the BluetoothError along with the peripheral held
 * by the base class.
 */
namespace CYMENIA.IO.Bluetooth;

public class BluetoothPeripheralErrorEventArgs : BluetoothPeripheralEventArgs
{
    public BluetoothError Error { get; }

    public BluetoothPeripheralErrorEventArgs(IBluetoothPeripheral peripheral, BluetoothError err) : base(peripheral)
    {
        Error = err;
    }
}
