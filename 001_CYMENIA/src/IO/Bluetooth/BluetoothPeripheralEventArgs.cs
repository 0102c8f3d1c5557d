/*
 * Base event data naming the peripheral an event concerns, set once in the constructor.
 */
using System;

namespace CYMENIA.IO.Bluetooth;

public class BluetoothPeripheralEventArgs : EventArgs
{
    public IBluetoothPeripheral Peripheral { get; private set; }

    public BluetoothPeripheralEventArgs(IBluetoothPeripheral peripheral)
    {
        Peripheral = peripheral;
    }
}
