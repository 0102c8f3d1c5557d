/*
 * Declares one callback per GATT event: connection state changes, service discovery,
 * characteristic reads, writes, notifications and notify-state changes, descriptor reads and RSSI
 * readings. Each callback carries a GattHandle and a BluetoothError.
 */
using Android;
using Android.Bluetooth;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.Android.IO.Bluetooth.Android16
{
#nullable disable
  internal interface BleExecutorListener
  {
    /// <summary>
    /// The GeneratedEnum attribute marks newState as Android's ProfileState enum from the binding.
    /// </summary>
    void OnConnectionStateChange(GattHandle gatt, BluetoothError err, [global::Android.Runtime.GeneratedEnum] ProfileState newState);

    void OnServicesDiscovered(GattHandle gatt, BluetoothError err);

    void OnCharacteristicRead(GattHandle gatt, BluetoothGattCharacteristic characteristic, BluetoothError err, byte[] newValue);

    /// <summary>
    /// Read results and notifications both pass their bytes in newValue, next to the
    /// characteristic.
    /// </summary>
    void OnCharacteristicChanged(GattHandle gatt, BluetoothGattCharacteristic characteristic, BluetoothError err, byte[] newValue);

    void OnCharacteristicWrite(GattHandle gatt, BluetoothGattCharacteristic characteristic, BluetoothError err);

    void OnCharacteristicNotifyChanged(GattHandle gatt, BluetoothGattCharacteristic characteristic, BluetoothError err);

    void OnDescriptorRead(GattHandle gatt, BluetoothGattDescriptor descriptor, BluetoothError err);

    void OnReadRemoteRssi(GattHandle gatt, int rssi, BluetoothError err);
  }
}
