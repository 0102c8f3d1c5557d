/*
 * Coarse signal strength buckets; None is the zero default.
 */
namespace CYMENIA.IO.Bluetooth
{
    public enum BluetoothPeripheralSignalStength
    {
        None,
        Low,
        Medium,
        High
    }
}
