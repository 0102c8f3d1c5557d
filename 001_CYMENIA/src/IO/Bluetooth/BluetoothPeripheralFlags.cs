/*
 * Four connect and disconnect facts held as independent bits, named like the booleans of
 * ILastConnectDisconnectAttemptState; None clears all.
 */
using System;

namespace CYMENIA.IO.Bluetooth
{
    [Flags]
    public enum BluetoothPeripheralFlags
    {
        None = 0,
        LastConnectionAttemptWasByUser = 0x1,
        LastDisconnectionAttemptWasByUser = 0x2,
        LastConnectionWasByUser = 0x4,
        LastDisconnectionWasByUser = 0x8
    }
}
