/*
 * Peripheral connection states; Disconnected is the zero default.
 */
namespace CYMENIA.IO.Bluetooth
{
    public enum BluetoothPeripheralState
    {
        Disconnected,
        Disconnecting,
        Connecting,
        Connected
    }
}
