using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO
{
    public static class DeviceServiceTypeExtensions
    {
        /// <summary>
        /// Maps a device kind to the wireless services that identify it; speed and cadence covers
        /// both the cycling and running services.
        /// </summary>
        public static BluetoothServiceType[] GetBluetoothServiceType(this DeviceType deviceType)
        {
            switch (deviceType) {
            case DeviceType.PeldeTix: return new BluetoothServiceType[] { BluetoothServiceType.PeldeTix };
            case DeviceType.FirmwareUpdate: return new BluetoothServiceType[] { BluetoothServiceType.DeviceFirmwareUpdate };
            case DeviceType.HeartRate: return new BluetoothServiceType[] { BluetoothServiceType.HeartRate };
            case DeviceType.Moxy: return new BluetoothServiceType[] { BluetoothServiceType.Moxy };
            case DeviceType.SpeedAndCadence: return new BluetoothServiceType[] {
                BluetoothServiceType.CyclingSpeedAndCadence,
                BluetoothServiceType.RunningSpeedAndCadence
            };
            case DeviceType.Power: return new BluetoothServiceType[] { BluetoothServiceType.CyclingPower };
            case DeviceType.PulseOx: return new BluetoothServiceType[] { BluetoothServiceType.PulseOximeter };
            }
            // Unmapped kinds get a one-element array holding the enum's default value, not an
            // empty array.
            return new BluetoothServiceType[1];
        }
    }
}
