/*
 * Service handler tied to one Bluetooth device and service, naming the characteristic types it
 * uses.
 */
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices
{
    public interface IBluetoothDeviceServiceHandler : IDeviceServiceHandler
    {
        IBluetoothDevice BluetoothDevice { get; }

        IBluetoothService BluetoothService { get; }

        BluetoothCharacteristicType[] CharacteristicTypes { get; }
    }
}
