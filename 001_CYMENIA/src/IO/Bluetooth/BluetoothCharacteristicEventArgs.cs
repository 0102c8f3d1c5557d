/*
 * Event data for one characteristic of a service on a peripheral, with an error that the shorter
 * constructor sets to BluetoothError.OK.
 */
namespace CYMENIA.IO.Bluetooth
{
    public class BluetoothCharacteristicEventArgs : BluetoothServiceEventArgs
    {
        public IBluetoothCharacteristic Characteristic { get; private set; }
        /// <summary>
        /// Check Error.IsSuccess rather than comparing references, since success is decided by code
        /// alone.
        /// </summary>
        public BluetoothError Error { get; private set; }

        public BluetoothCharacteristicEventArgs(IBluetoothPeripheral peripheral, IBluetoothService service, IBluetoothCharacteristic characteristic )
            : this( peripheral, service, characteristic, BluetoothError.OK )
        { }

        public BluetoothCharacteristicEventArgs(IBluetoothPeripheral peripheral, IBluetoothService service, IBluetoothCharacteristic characteristic, BluetoothError err )
            : base( peripheral, service)
        {
            Characteristic = characteristic;
            Error = err;
        }
    }
}
