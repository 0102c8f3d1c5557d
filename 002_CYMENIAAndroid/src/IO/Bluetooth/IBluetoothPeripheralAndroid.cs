/*
 * Requests characteristic writes, reads and notification enabling on an Android peripheral, each
 * reporting through a bool return value.
 */
using Android.Bluetooth;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.Android.IO.Bluetooth
{
  public interface IBluetoothPeripheralAndroid
  {
    bool WriteCharacteristicValue(BluetoothGattCharacteristic characteristic, byte[] value);
    bool ReadCharacteristicValue(BluetoothGattCharacteristic characteristic);
    bool EnableCharacteristicNotification(BluetoothGattCharacteristic characteristic);
  }
}
