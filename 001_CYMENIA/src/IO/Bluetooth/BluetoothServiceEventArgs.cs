namespace CYMENIA.IO.Bluetooth;

/// <summary>
/// Event args class for service events.
/// </summary>
public class BluetoothServiceEventArgs : BluetoothPeripheralEventArgs
{
    /// <summary>
    /// The service object.
    /// </summary>
    public IBluetoothService Service { get; private set; }

    /// <summary>
    /// Pairs the service with its peripheral; neither can change after construction.
    /// </summary>
    public BluetoothServiceEventArgs(IBluetoothPeripheral peripheral, IBluetoothService service) : base(peripheral)
    {
        Service = service;
    }
}
