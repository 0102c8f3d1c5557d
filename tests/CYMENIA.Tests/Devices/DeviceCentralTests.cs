/*
 * Drives a DeviceCentral over a fake Bluetooth central to check scanning. Starting a scanner for
 * some device types must request those types' service UUIDs. Each advertised peripheral offering
 * one of them must become the matching device class, and stopping the last scanner must stop the
 * Bluetooth scan. ScanningCentral records the requested services and raises PeripheralAdded when
 * the test advertises a peripheral. AdvertisingPeripheral only carries advertisement data and
 * never connects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.Devices;
using CYMENIA.Util;
using Xunit;

namespace CYMENIA.Tests.Devices
{
    [Collection(DeviceTestCollection.Name)]
    public class DeviceCentralTests
    {
        /// <summary>
        /// Events the test does not use have empty add and remove accessors, so subscribing to them
        /// does nothing.
        /// </summary>
        private class ScanningCentral : IBluetoothCentral
        {
            public List<IBluetoothPeripheral> Peripherals { get; } = new List<IBluetoothPeripheral>();
            /// <summary>
            /// The set is replaced on each start and emptied on stop, so it shows only the current
            /// scan request.
            /// </summary>
            public ISet<Guid> ScannedServices { get; private set; } = new HashSet<Guid>();

            public event EventHandler<BluetoothCentralStateChangedEventArgs> StateChanged { add { } remove { } }
            public event EventHandler<BluetoothCentralEventArgs> PeripheralsScanTimedOut { add { } remove { } }
            public event EventHandler<BluetoothPeripheralEventArgs> PeripheralAdded;
            public event EventHandler<BluetoothPeripheralEventArgs> PeripheralRemoved { add { } remove { } }

            public BluetoothCentralState State => BluetoothCentralState.PoweredOn;
            public bool IsScanning { get; private set; }

            /// <summary>
            /// The timeout arguments are ignored, and the scan runs until
            /// StopScanningForPeripherals.
            /// </summary>
            public Task<bool> StartScanningForPeripheralsAsync(IList<Guid> serviceIdentifiers, TimeSpan? scanTimeoutInterval = null, TimeSpan? staleAdvertisementInterval = null)
            {
                ScannedServices = new HashSet<Guid>(serviceIdentifiers);
                IsScanning = true;
                return Task.FromResult(true);
            }

            public bool StopScanningForPeripherals()
            {
                ScannedServices = new HashSet<Guid>();
                IsScanning = false;
                return true;
            }

            /// <summary>
            /// Returns a copy, so callers enumerating it are not affected by later Advertise calls.
            /// </summary>
            public IEnumerable<IBluetoothPeripheral> GetPeripherals() => Peripherals.ToList();

            public bool IsPeripheralValid(IBluetoothPeripheral peripheral) => Peripherals.Contains(peripheral);

            /// <summary>
            /// The peripheral is added before PeripheralAdded is raised, so handlers that call
            /// GetPeripherals or IsPeripheralValid already see it.
            /// </summary>
            public void Advertise(IBluetoothPeripheral peripheral)
            {
                Peripherals.Add(peripheral);
                PeripheralAdded?.Invoke(this, new BluetoothPeripheralEventArgs(peripheral));
            }
        }

        /// <summary>
        /// A peripheral in range that refuses connections, so its device is listed but never
        /// interrogated.
        /// </summary>
        private class AdvertisingPeripheral : IBluetoothPeripheral
        {
            public AdvertisingPeripheral(string name, params BluetoothServiceType[] services)
            {
                // The name, a signal strength of -60 and the UUIDs of the given services make up
                // the advertisement that DeviceCentral matches on.
                AdvertisedData = new BluetoothPeripheralAdvertisementData(name, -60, services.Select(x => x.GetBluetoothUniveralUniqueIdentifier()));
            }

            public event EventHandler<BluetoothPeripheralEventArgs> ServicesDiscovered { add { } remove { } }
            public event EventHandler<BluetoothPeripheralStateChangedEventArgs> StateChanged { add { } remove { } }
            public event EventHandler<BluetoothPeripheralEventArgs> AdvertisedDataUpdated { add { } remove { } }
            public event EventHandler<BluetoothPeripheralSignalStrengthChangedEventArgs> SignalStrengthChanged { add { } remove { } }
            public event EventHandler<BluetoothPeripheralErrorEventArgs> ErrorReceived { add { } remove { } }

            public Guid Identifier { get; } = Guid.NewGuid();
            public string Name => AdvertisedData.Name;
            public string DisplayName => AdvertisedData.Name;
            public object NativePeripheral => null;
            public bool IsDisposed => false;
            public ILastConnectDisconnectAttemptState LastConnectDisconnectAttempt { get; } = new LastConnectDisconnectAttemptState();
            public BluetoothPeripheralAdvertisementData AdvertisedData { get; }
            public BluetoothPeripheralSignalStength SignalStrength => BluetoothPeripheralSignalStength.High;
            public IReadOnlyCollection<IBluetoothService> Services => new IBluetoothService[0];
            public BluetoothPeripheralState State => BluetoothPeripheralState.Disconnected;
            public bool RemoveStaleAdvertisedData { get; set; }
            public void DiscoverServices(params Guid[] serviceIdentifiers) { }
            /// <summary>
            /// Refusing every connection keeps each device disconnected, which the
            /// HasConnectedDevices check below relies on.
            /// </summary>
            public bool Connect(bool userAction) => false;
            public void Disconnect(bool userAction) { }
            public void Dispose() { }
        }

        [Fact]
        public void ScannersAskForTheServicesOfTheirDeviceTypesAndEachPeripheralBecomesTheRightDevice()
        {
            var bluetooth = new ScanningCentral();
            var central = new DeviceCentral(bluetooth, false, new DeviceSettingsManager());
            // Registered so any code that resolves DeviceCentral through the locator gets this
            // instance.
            DefaultServiceLocator.Register(() => central);
            var changes = 0;
            central.DevicesChanged += (s, e) => changes++;

            // Only the system GPS is known before anything is scanned for.
            Assert.IsType<SystemGeoLocationDevice>(Assert.Single(central.GetDevices()));

            var scanner = central.CreateScanner("test");
            scanner.Start(new[] { DeviceType.HeartRateMonitor, DeviceType.FitnessMachine });
            // Asking for FitnessMachine requests both the FTMS and the Trax FE-C service. Order
            // does not matter, so both sides are sorted.
            Assert.Equal(
                new[] { BluetoothServiceType.HeartRate, BluetoothServiceType.FitnessMachine, BluetoothServiceType.Trax_FE_C }
                    .Select(x => x.GetBluetoothUniveralUniqueIdentifier()).OrderBy(x => x),
                bluetooth.ScannedServices.OrderBy(x => x));

            // The extra Battery service does not stop the heart-rate match.
            bluetooth.Advertise(new AdvertisingPeripheral("Chest strap", BluetoothServiceType.HeartRate, BluetoothServiceType.Battery));
            bluetooth.Advertise(new AdvertisingPeripheral("Smart trainer", BluetoothServiceType.FitnessMachine));
            bluetooth.Advertise(new AdvertisingPeripheral("FE-C trainer", BluetoothServiceType.Trax_FE_C));
            // Not asked for: a power meter stays off the list.
            bluetooth.Advertise(new AdvertisingPeripheral("Power meter", BluetoothServiceType.CyclingPower));

            var devices = central.GetDevices().ToList();
            // The system GPS plus the three matching peripherals.
            Assert.Equal(4, devices.Count);
            Assert.IsType<BluetoothDevice>(devices.Single(x => x.DisplayName == "Chest strap"));
            // Both trainers get the same device class, and the advertised service decides its
            // protocol.
            Assert.Equal(FitnessMachineProtocol.FTMS, Assert.IsType<FitnessMachineBluetoothDevice>(devices.Single(x => x.DisplayName == "Smart trainer")).FitnessMachineProtocol);
            Assert.Equal(FitnessMachineProtocol.FEC, Assert.IsType<FitnessMachineBluetoothDevice>(devices.Single(x => x.DisplayName == "FE-C trainer")).FitnessMachineProtocol);
            // At least one DevicesChanged event per added device; more are allowed.
            Assert.True(changes >= 3);
            // None of them connected, so none is in use.
            Assert.False(central.HasConnectedDevices);

            // With the last scanner stopped the scan stops.
            scanner.Stop();
            // The fake's IsScanning turns false only in StopScanningForPeripherals, so this shows
            // the stop reached the Bluetooth central.
            Assert.False(bluetooth.IsScanning);
            scanner.Dispose();
        }
    }
}
