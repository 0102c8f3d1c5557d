using System;

namespace CYMENIA.IO.Bluetooth;

/// <summary>
/// Event args class for signal strength changed events.
/// </summary>
public class BluetoothPeripheralSignalStrengthChangedEventArgs : EventArgs
{
    /// <summary>
    /// The peripheral object.
    /// </summary>
    public IBluetoothPeripheral Peripheral { get; private set; }

    /// <summary>
    /// The new signal strength value.
    /// </summary>
    public BluetoothPeripheralSignalStength NewSignalStength { get; private set; }

    /// <summary>
    /// The old signal strength value.
    /// </summary>
    public BluetoothPeripheralSignalStength OldSignalStength { get; private set; }

    /// <summary>
    /// Argument order is new then old. Both share one enum type, so swapping them still compiles
    /// and silently reverses the reported change.
    /// </summary>
    public BluetoothPeripheralSignalStrengthChangedEventArgs(IBluetoothPeripheral peripheral, BluetoothPeripheralSignalStength newSignalStength, BluetoothPeripheralSignalStength oldSignalStength)
    {
        Peripheral = peripheral;
        NewSignalStength = newSignalStength;
        OldSignalStength = oldSignalStength;
    }
}
