/*
 * Maps a discovered Bluetooth service to the handler class that decodes it, passing the owning
 * device and the service instance to that handler's constructor. Each call builds a new handler,
 * so calling it twice for one service yields two separate handlers. A null service, or a service
 * type with no case in the switch, gives null, which callers must treat as an unsupported service.
 */
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.Battery;
using CYMENIA.IO.Devices.DeviceServices;
using CYMENIA.IO.Devices.DeviceServices.DFU;
using CYMENIA.IO.Devices.DeviceServices.CyclingPower;
using CYMENIA.IO.Devices.DeviceServices.DeviceInformation;
using CYMENIA.IO.Devices.DeviceServices.HeartRate;
using CYMENIA.IO.Devices.DeviceServices.Moxy;
using CYMENIA.IO.Devices.DeviceServices.SpeedCadence;
using CYMENIA.IO.Devices.DeviceServices.RunningSpeedCadence;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.IO.Devices.DeviceServices.PulseOximeter;
using CYMENIA.IO.Devices.DeviceServices.HealthThermometer;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.IO.Devices.DeviceServices.FEC;
using CYMENIA.IO.Devices.DeviceServices.CoreBody;
using CYMENIA.IO.Devices.DeviceServices.Sportamon;
using CYMENIA.IO.Devices.DeviceServices.SportamonFyer;

namespace CYMENIA.IO.Devices
{
    public static class DeviceServiceFactory
    {
        #region Methods

        /// <summary>
        /// Selection goes only by serviceInstance.Type; the device is consulted just in the
        /// Sportamon case, where its display name picks between two handlers.
        /// </summary>
        public static IDeviceServiceHandler CreateServiceHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
        {
            // Checked before the switch because reading Type on a null service would throw.
            if (serviceInstance == null) { return null; }

            switch (serviceInstance.Type)
            {
                case BluetoothServiceType.Battery: return new BatteryInformationHandler(device, serviceInstance);
                case BluetoothServiceType.DeviceInformation: return new DeviceInformationHandler(device, serviceInstance);
                case BluetoothServiceType.HeartRate: return new HeartRateHandler(device, serviceInstance);
                case BluetoothServiceType.PeldeTix: return new PeldeTixHandler(device, serviceInstance);
                case BluetoothServiceType.DeviceFirmwareUpdate: return new DeviceFirmwareUpdateHandler(device, serviceInstance);
                case BluetoothServiceType.CyclingSpeedAndCadence: return new SpeedCadenceHandler(device, serviceInstance);
                case BluetoothServiceType.CyclingPower: return new CyclingPowerHandler(device, serviceInstance);
                case BluetoothServiceType.RunningSpeedAndCadence: return new RunningSpeedCadenceHandler(device, serviceInstance);
                case BluetoothServiceType.Moxy: return new MoxyHandler(device, serviceInstance);
                case BluetoothServiceType.PulseOximeter: return new PulseOximeterHandler(device, serviceInstance);
                case BluetoothServiceType.HealthThermometer: return new HealthThermometerHandler(device, serviceInstance);
                case BluetoothServiceType.FitnessMachine: return new FitnessMachineHandler(device, serviceInstance);
                case BluetoothServiceType.Trax_FE_C: return new FECHandler(device, serviceInstance);
                case BluetoothServiceType.CoreBody: return new CoreBodyHandler(device, serviceInstance);
                // The Fyer model sends only NIRS packets in its own layout.
                case BluetoothServiceType.Sportamon:
                    // This is a case-sensitive substring test on DisplayName, so a name such as
                    // "Sportamon Fyer 2" takes the Fyer handler while "sportamon fyer" does not.
                    return device.DisplayName.Contains("Fyer")
                        ? new SportamonFyerHandler(device, serviceInstance)
                        : new SportamonHandler(device, serviceInstance);
            }
            // Reached for any service type without a case above; the caller gets no handler rather
            // than an exception.
            return null;
        }
        #endregion
    }
}
