/*
 * Adds the raw characteristic bytes to characteristic event data and passes peripheral, service,
 * characteristic and error to the base unchanged.
 */
namespace CYMENIA.IO.Bluetooth
{
    public class BluetoothCharacteristicValueEventArgs : BluetoothCharacteristicEventArgs
    {
        public BluetoothCharacteristicValueEventArgs(IBluetoothPeripheral peripheral, IBluetoothService service, IBluetoothCharacteristic characteristic, byte[] value, BluetoothError err)
            : base(peripheral, service, characteristic, err)
        {
            Value = value;
        }

        public byte[] Value { get; }
    }
}
