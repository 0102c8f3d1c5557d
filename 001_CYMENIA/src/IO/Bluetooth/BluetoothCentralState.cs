/*
 * Radio state of the Bluetooth central; Unknown is the zero default.
 */
namespace CYMENIA.IO.Bluetooth
{
    public enum BluetoothCentralState
    {
        Unknown,
        Unsupported,
        Unauthorized,
        PoweredOn,
        Resetting,
        PoweredOff
    }
}
