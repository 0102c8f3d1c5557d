/*
 * Maps each device type to the Bluetooth service types that identify it, so code that knows the
 * kind of device wanted can look up which advertised services to match.
 */
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO
{
    public static class DeviceServiceTypeExtensions
    {
        /// <summary>
        /// Each call builds a new array, so callers may change the result without affecting other
        /// callers.
        /// </summary>
        public static BluetoothServiceType[] GetBluetoothServiceType(this DeviceType deviceType)
        {
            switch (deviceType) {
            case DeviceType.PeldeTixUnit: return new BluetoothServiceType[] { BluetoothServiceType.PeldeTix };
            case DeviceType.PeldeTixDeviceFirmwareUpdate: return new BluetoothServiceType[] { BluetoothServiceType.DeviceFirmwareUpdate };
            case DeviceType.HeartRateMonitor: return new BluetoothServiceType[] { BluetoothServiceType.HeartRate };
            case DeviceType.MoxyUnit: return new BluetoothServiceType[] { BluetoothServiceType.Moxy };
            // Speed and cadence sensors match either the cycling or the running variant of the
            // service.
            case DeviceType.SpeedCadenceUnit: return new BluetoothServiceType[] {
                BluetoothServiceType.CyclingSpeedAndCadence,
                BluetoothServiceType.RunningSpeedAndCadence
            };
            case DeviceType.CyclingPowerUnit: return new BluetoothServiceType[] { BluetoothServiceType.CyclingPower };
            case DeviceType.PulseOximeter: return new BluetoothServiceType[] { BluetoothServiceType.PulseOximeter };
            case DeviceType.ThermometerUnit: return new BluetoothServiceType[] { BluetoothServiceType.HealthThermometer };
            // Fitness machines are matched by two services, the standard one and Trax_FE_C.
            case DeviceType.FitnessMachine: return new BluetoothServiceType[] {
                BluetoothServiceType.FitnessMachine,
                BluetoothServiceType.Trax_FE_C
            };
            case DeviceType.Sportamon: return new BluetoothServiceType[] { BluetoothServiceType.Sportamon };
            case DeviceType.COREBody: return new BluetoothServiceType[] { BluetoothServiceType.CoreBody };
            }
            // Any other device type gets a one-element array holding the enum's zero value, not an
            // empty array, so the result always has at least one entry.
            return new BluetoothServiceType[1];
        }
    }
}
