using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.Devices;
using CYMENIA.IO.Devices.Devices.Simulated;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;

namespace CYMENIA.IO.Devices
{
    /// <summary>
    /// Keeps the list of known devices. While any DeviceScanner is enabled it scans for the
    /// services of the device types the scanners ask for (less the types disabled in the
    /// configuration), creates a device for each peripheral found, interrogates it, and
    /// reconnects preferred devices whenever they are in range. The system GPS is always listed,
    /// and the simulated devices when the configuration enables them.
    /// </summary>
    public class DeviceCentral
    {
        /// <summary>
        /// How often the device list is re-evaluated while scanning.
        /// </summary>
        private static readonly TimeSpan EvaluationInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// In low power mode a scan stops after this long and restarts on the next evaluation.
        /// </summary>
        private static readonly TimeSpan LowPowerScanInterval = TimeSpan.FromSeconds(10);

        private readonly IBluetoothCentral _bluetoothCentral;
        private readonly bool _lowPowerScanning;
        private readonly DeviceSettingsManager _deviceSettingsManager;

        private readonly object _sync = new object();
        private readonly List<IDevice> _devices = new List<IDevice>();
        private readonly Dictionary<Guid, BluetoothDevice> _devicesByPeripheral = new Dictionary<Guid, BluetoothDevice>();
        private readonly List<DeviceScanner> _scanners = new List<DeviceScanner>();
        private readonly HashSet<IDevice> _autoConnected = new HashSet<IDevice>();

        private HashSet<Guid> _scannedServices = new HashSet<Guid>();
        private Timer _evaluationTimer;
        private bool _simulatedDevicesAdded;

        public DeviceCentral(IBluetoothCentral bluetoothCentral, bool lowPowerScanning, DeviceSettingsManager deviceSettingsManager)
        {
            _bluetoothCentral = bluetoothCentral ?? throw new ArgumentNullException(nameof(bluetoothCentral));
            _deviceSettingsManager = deviceSettingsManager ?? throw new ArgumentNullException(nameof(deviceSettingsManager));
            _lowPowerScanning = lowPowerScanning;

            _bluetoothCentral.PeripheralAdded += OnPeripheralAdded;
            _bluetoothCentral.PeripheralRemoved += OnPeripheralRemoved;
            _bluetoothCentral.StateChanged += OnBluetoothCentralStateChanged;
            _bluetoothCentral.PeripheralsScanTimedOut += OnPeripheralsScanTimedOut;

            AddDevice(new SystemGeoLocationDevice(_deviceSettingsManager));
        }

        #region Events

        /// <summary>
        /// A device was added to or removed from the list.
        /// </summary>
        public event EventHandler DevicesChanged;

        /// <summary>
        /// A device connected, disconnected, finished its interrogation or changed its services.
        /// </summary>
        public event EventHandler ConnectedDevicesChanged;

        #endregion

        #region Device lists

        /// <summary>
        /// Scanning needs Bluetooth switched on.
        /// </summary>
        public bool CanDiscoverDevices => _bluetoothCentral.State == BluetoothCentralState.PoweredOn;

        public bool HasConnectedDevices => GetConnectedDevices().Count > 0;

        public IEnumerable<IDevice> GetDevices()
        {
            EnsureSimulatedDevices();
            lock (_sync)
            {
                return _devices.Where(x => !x.IsDisposed).ToList();
            }
        }

        /// <summary>
        /// Devices that are connected and fully interrogated, in the order they were found.
        /// </summary>
        public IList<IDevice> GetConnectedDevices()
        {
            lock (_sync)
            {
                return _devices.Where(IsUsable).ToList();
            }
        }

        public IDevice FindConnectedDeviceWithServiceHandler<T>() where T : IDeviceServiceHandler
        {
            return GetConnectedDevices().FirstOrDefault(x => x.HasServiceHandler<T>());
        }

        public IDevice FindConnectedPeldeTix()
        {
            return FindConnectedDeviceWithServiceHandler<IPeldeTixHandler>();
        }

        public IDevice FindConnectedFitnessMachine()
        {
            return FindConnectedDeviceWithServiceHandler<IFitnessMachineHandler>();
        }

        /// <summary>
        /// The measurements of device that another connected device also produces on the same
        /// channel. Recording both would mix two sources in one series.
        /// </summary>
        public IEnumerable<MeasurementIdentifier> FindMeasurementTypeIntersection(IDevice device)
        {
            if (device == null)
            {
                return Enumerable.Empty<MeasurementIdentifier>();
            }

            var others = GetConnectedDevices()
                .Where(x => !ReferenceEquals(x, device))
                .SelectMany(x => x.GetEnabledMeasurementTypes())
                .ToList();

            return device.GetEnabledMeasurementTypes().Where(others.Contains).ToList();
        }

        private static bool IsUsable(IDevice device)
        {
            return !device.IsDisposed && device.IsConnected && device.InterrogationState == DeviceInterrogationState.Completed;
        }

        #endregion

        #region Scanners

        public DeviceScanner CreateScanner(string name)
        {
            var scanner = new DeviceScanner(this, name);
            lock (_sync)
            {
                _scanners.Add(scanner);
            }
            return scanner;
        }

        public void DisposeScanner(DeviceScanner scanner)
        {
            lock (_sync)
            {
                _scanners.Remove(scanner);
            }
            UpdateScanners();
        }

        /// <summary>
        /// Stops the current scan and starts it again, so changed scan settings take effect.
        /// </summary>
        public void RestartScanner()
        {
            lock (_sync)
            {
                _scannedServices = new HashSet<Guid>();
            }
            _bluetoothCentral.StopScanningForPeripherals();
            UpdateScanners();
        }

        /// <summary>
        /// Scans for the services of every device type an enabled scanner asks for and the
        /// configuration does not disable; with none left the scan stops.
        /// </summary>
        public void UpdateScanners()
        {
            EnsureSimulatedDevices();

            var deviceTypes = GetDeviceTypesToScan();
            var services = new HashSet<Guid>(deviceTypes
                .SelectMany(x => x.GetBluetoothServiceType())
                .Where(x => x != BluetoothServiceType.Unknown)
                .Select(x => x.GetBluetoothUniveralUniqueIdentifier()));

            bool start;
            lock (_sync)
            {
                start = services.Count > 0 && CanDiscoverDevices
                    && (!_bluetoothCentral.IsScanning || !services.SetEquals(_scannedServices));
                _scannedServices = services;

                if (services.Count > 0 || deviceTypes.Count > 0)
                {
                    _evaluationTimer ??= new Timer(_ => EvaluateDevices(), null, EvaluationInterval, EvaluationInterval);
                }
                else
                {
                    _evaluationTimer?.Dispose();
                    _evaluationTimer = null;
                }
            }

            if (services.Count == 0)
            {
                if (_bluetoothCentral.IsScanning)
                {
                    _bluetoothCentral.StopScanningForPeripherals();
                }
            }
            else if (start)
            {
                if (_bluetoothCentral.IsScanning)
                {
                    _bluetoothCentral.StopScanningForPeripherals();
                }
                ThreadHelper.Forget(_bluetoothCentral.StartScanningForPeripheralsAsync(
                    services.ToList(),
                    _lowPowerScanning ? LowPowerScanInterval : (TimeSpan?)null,
                    DeviceConstants.StaleAdvertisementDataInterval));
            }

            EvaluateDevices();
        }

        private ISet<DeviceType> GetDeviceTypesToScan()
        {
            var disabled = ConfigurationManager.Current?.DisabledDeviceTypes ?? new List<DeviceType>();
            lock (_sync)
            {
                return new HashSet<DeviceType>(_scanners
                    .Where(x => x.IsEnabled)
                    .SelectMany(x => x.DeviceTypesToScan)
                    .Where(x => !disabled.Contains(x)));
            }
        }

        #endregion

        #region Discovery

        private void OnPeripheralAdded(object sender, BluetoothPeripheralEventArgs e)
        {
            AddPeripheral(e?.Peripheral);
            EvaluateDevices();
        }

        private void AddPeripheral(IBluetoothPeripheral peripheral)
        {
            if (peripheral == null || peripheral.IsDisposed)
            {
                return;
            }

            BluetoothDevice device;
            lock (_sync)
            {
                if (_devicesByPeripheral.TryGetValue(peripheral.Identifier, out var known) && !known.IsDisposed)
                {
                    return;
                }
                if (!IsWanted(peripheral))
                {
                    return;
                }
            }

            device = CreateDevice(peripheral);
            lock (_sync)
            {
                _devicesByPeripheral[peripheral.Identifier] = device;
            }
            AddDevice(device);
        }

        /// <summary>
        /// A peripheral that went out of range takes its device off the list, unless the device is
        /// still connected.
        /// </summary>
        private void OnPeripheralRemoved(object sender, BluetoothPeripheralEventArgs e)
        {
            var peripheral = e?.Peripheral;
            if (peripheral == null)
            {
                return;
            }

            BluetoothDevice device;
            lock (_sync)
            {
                if (!_devicesByPeripheral.TryGetValue(peripheral.Identifier, out device)
                    || device.IsConnected || device.IsConnecting)
                {
                    return;
                }
                _devicesByPeripheral.Remove(peripheral.Identifier);
            }

            RemoveDevice(device);
        }

        private bool IsWanted(IBluetoothPeripheral peripheral)
        {
            var advertised = peripheral.AdvertisedData;
            if (advertised == null)
            {
                return false;
            }
            if (advertised.Rssi < DeviceConstants.MinimumRssi)
            {
                return false;
            }
            return advertised.ServiceIdentifiers.Any(_scannedServices.Contains);
        }

        /// <summary>
        /// The advertised services decide the kind of device: an advertisement-only Moxy, a
        /// trainer (FTMS or FE-C), a CORE sensor, or a plain Bluetooth device whose handlers come
        /// from the services it offers once connected.
        /// </summary>
        private BluetoothDevice CreateDevice(IBluetoothPeripheral peripheral)
        {
            var advertised = peripheral.AdvertisedData;

            if (advertised.HasService(BluetoothServiceType.Moxy) && advertised.ManufacturerData?.Length >= 8)
            {
                return new MoxyAdvertisementDataDevice(peripheral, _deviceSettingsManager);
            }
            if (advertised.HasService(BluetoothServiceType.FitnessMachine))
            {
                return new FitnessMachineBluetoothDevice(peripheral, _deviceSettingsManager, FitnessMachineProtocol.FTMS);
            }
            if (advertised.HasService(BluetoothServiceType.Trax_FE_C))
            {
                return new FitnessMachineBluetoothDevice(peripheral, _deviceSettingsManager, FitnessMachineProtocol.FEC);
            }
            if (advertised.HasService(BluetoothServiceType.CoreBody))
            {
                return new CoreBodyDevice(peripheral, _deviceSettingsManager);
            }
            return new BluetoothDevice(peripheral, _deviceSettingsManager);
        }

        private void EnsureSimulatedDevices()
        {
            if (_simulatedDevicesAdded || ConfigurationManager.Current?.SimulateDevicesEnabled != true)
            {
                return;
            }
            _simulatedDevicesAdded = true;

            AddDevice(new SimulatedVO2Device(_deviceSettingsManager, SimulatedVO2Device.FixedIdentifier));
            AddDevice(new SimulatedHeartRateDevice(_deviceSettingsManager));
            AddDevice(new SimulatedPowerDevice(_deviceSettingsManager));
            AddDevice(new SimulatedSpeedCadenceDevice(_deviceSettingsManager));
            AddDevice(new SimulatedMoxyDevice(_deviceSettingsManager, 1, SimulatedMoxyDevice.FixedIdentifier));
            AddDevice(new SimulatedThermometerDevice(_deviceSettingsManager));
            AddDevice(new SimulatedFitnessMachineDevice(_deviceSettingsManager));
            AddDevice(new SimulatedFitnessMachineSpeedDevice(_deviceSettingsManager));
            AddDevice(new SimulatedTrainRedDevice(_deviceSettingsManager));
        }

        private void AddDevice(IDevice device)
        {
            lock (_sync)
            {
                _devices.Add(device);
            }

            device.ConnectedStateChanged += OnDeviceStateChanged;
            device.ServicesChanged += OnDeviceStateChanged;
            device.InterrogationStateChanged += OnDeviceInterrogationStateChanged;

            DevicesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RemoveDevice(IDevice device)
        {
            lock (_sync)
            {
                _devices.Remove(device);
            }

            device.ConnectedStateChanged -= OnDeviceStateChanged;
            device.ServicesChanged -= OnDeviceStateChanged;
            device.InterrogationStateChanged -= OnDeviceInterrogationStateChanged;
            device.Dispose();

            DevicesChanged?.Invoke(this, EventArgs.Empty);
            ConnectedDevicesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Connections

        private void OnDeviceStateChanged(object sender, EventArgs e)
        {
            ConnectedDevicesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDeviceInterrogationStateChanged(object sender, DeviceInterrogationStateChangedEventArgs e)
        {
            OnDeviceStateChanged(sender, e);
            DevicesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnBluetoothCentralStateChanged(object sender, BluetoothCentralStateChangedEventArgs e)
        {
            // Scans do not survive Bluetooth being switched off; start again when it is back.
            lock (_sync)
            {
                _scannedServices = new HashSet<Guid>();
            }
            UpdateScanners();
        }

        /// <summary>
        /// A low power scan is restarted by the next evaluation; any other scan at once.
        /// </summary>
        private void OnPeripheralsScanTimedOut(object sender, BluetoothCentralEventArgs e)
        {
            if (!_lowPowerScanning)
            {
                UpdateScanners();
            }
        }

        /// <summary>
        /// Interrogates devices that are new or whose interrogation failed, a few at a time, and
        /// reconnects preferred devices that are not connected and were not disconnected by the
        /// user. Each device is looked at again only after AutoConnectEvaluationTimeout.
        /// </summary>
        private void EvaluateDevices()
        {
            // Peripherals seen before their type was scanned for are picked up here.
            foreach (var peripheral in _bluetoothCentral.GetPeripherals())
            {
                AddPeripheral(peripheral);
            }

            // A low power scan ends after a while and is started again here.
            if (_lowPowerScanning && GetDeviceTypesToScan().Count > 0 && !_bluetoothCentral.IsScanning && CanDiscoverDevices)
            {
                HashSet<Guid> services;
                lock (_sync)
                {
                    services = _scannedServices;
                }
                if (services.Count > 0)
                {
                    ThreadHelper.Forget(_bluetoothCentral.StartScanningForPeripheralsAsync(
                        services.ToList(),
                        _lowPowerScanning ? LowPowerScanInterval : (TimeSpan?)null,
                        DeviceConstants.StaleAdvertisementDataInterval));
                }
            }

            List<IDevice> devices;
            lock (_sync)
            {
                devices = _devices.Where(x => !x.IsDisposed).ToList();
            }

            var now = DateTime.Now;
            var inProgress = devices.Count(x => x.InterrogationState == DeviceInterrogationState.InProgress || IsLinking(x));

            foreach (var device in devices)
            {
                try
                {
                    EvaluateDevice(device, now, ref inProgress);
                }
                catch (Exception ex)
                {
                    Log.Error($"'{nameof(DeviceCentral)}': failed to evaluate '{device.DisplayName}'", ex);
                }
            }
        }

        /// <summary>
        /// A Bluetooth device reports IsConnecting until it has been interrogated; here only its
        /// link counts, so a device found by the scan is interrogated.
        /// </summary>
        private static bool IsLinking(IDevice device)
        {
            return device is IBluetoothDevice bluetoothDevice
                ? bluetoothDevice.Peripheral?.State == BluetoothPeripheralState.Connecting
                : device.IsConnecting;
        }

        private void EvaluateDevice(IDevice device, DateTime now, ref int inProgress)
        {
            if (device.IsConnected || IsLinking(device) || device.IsDisconnecting)
            {
                return;
            }

            if (device is IBluetoothDevice bluetoothDevice)
            {
                if (bluetoothDevice.Peripheral == null || bluetoothDevice.Peripheral.IsDisposed
                    || now - bluetoothDevice.LastAutoConnectEvaluation < DeviceConstants.AutoConnectEvaluationTimeout
                    || inProgress >= DeviceConstants.MaxInProgressConnections)
                {
                    return;
                }

                var lastAttempt = bluetoothDevice.LastConnectDisconnectAttempt;
                if (device.InterrogationState != DeviceInterrogationState.Completed)
                {
                    bluetoothDevice.LastAutoConnectEvaluation = now;
                    inProgress++;
                    device.Interrogate(DeviceConstants.DeviceInterrogationTimeout, null);
                }
                else if (device.IsPreferredDevice && lastAttempt?.LastDisconnectionWasByUser != true)
                {
                    bluetoothDevice.LastAutoConnectEvaluation = now;
                    inProgress++;
                    device.Connect(false);
                }
                return;
            }

            // The system GPS and the simulated devices connect at once; only preferred ones are
            // connected automatically, and only once, so a user disconnect stays.
            if (!device.IsPreferredDevice)
            {
                return;
            }
            lock (_sync)
            {
                if (!_autoConnected.Add(device))
                {
                    return;
                }
            }
            device.Connect(false);
        }

        #endregion
    }
}
