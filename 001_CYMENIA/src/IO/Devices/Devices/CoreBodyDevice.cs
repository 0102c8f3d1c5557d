/*
 * Declares a Bluetooth device that names the core body and battery services to its BluetoothDevice
 * base, adding no state of its own.
 */
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive;

namespace CYMENIA.IO.Devices.Devices {
    public class CoreBodyDevice: BluetoothDevice {
        /// <summary>
        /// Peripheral and settings go straight to the base constructor unchanged.
        /// </summary>
        public CoreBodyDevice(IBluetoothPeripheral peripheral, DeviceSettingsManager deviceSettings): base(peripheral, deviceSettings) {
        }

        /// <summary>
        /// Builds a new two-element array on each call, core body service first, then battery.
        /// </summary>
        protected override IEnumerable<Guid> GetSupportedServiceUUID() {
            return new Guid[] { BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(BluetoothServiceType.CoreBody), BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(BluetoothServiceType.Battery) };
        }
    }
}
