/*
 * Device backed by a Bluetooth peripheral; it adds the peripheral and its state-change event, a
 * record of who last connected or disconnected it, and auto-connect bookkeeping.
 */
using System;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices
{
    public interface IBluetoothDevice : IDevice
    {
        event EventHandler<BluetoothPeripheralStateChangedEventArgs> PeripheralStateChanged;

        IBluetoothPeripheral Peripheral { get; }

        ILastConnectDisconnectAttemptState LastConnectDisconnectAttempt { get; }

        DateTime LastAutoConnectEvaluation { get; set; }

        bool AllowAutoMeasurementChannelChange { get; set; }
    }
}
