/*
 * StartScanningForPeripheralsAsync checks permissions and adapter state, then replaces any running
 * scan with a new ScanHandler. That handler's callbacks are posted to the main thread and acted on
 * only while it is still the current _scan, so results from a stopped or replaced scan are
 * dropped. A one-second timer refreshes the state and prunes peripherals that went quiet. The
 * _sync lock guards the scan fields, the peripheral dictionary and the permission fields. Each new
 * peripheral is created as the Android 16 class or the older class, depending on the OS level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using CYMENIA.Android.IO.Bluetooth.Android16;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;
using Manifest = Android.Manifest;
using Permission = Android.Content.PM.Permission;

namespace CYMENIA.Android.IO.Bluetooth
{
    /// <summary>
    /// Scans for LE peripherals through the adapter's scanner and keeps one peripheral per device
    /// address, updated with each advertisement. The state follows the adapter; a refused scan
    /// permission makes it Unauthorized until the permission is granted. Events are raised on the
    /// main thread.
    /// </summary>
    public sealed class BluetoothCentral : IBluetoothCentral
    {
        /// <summary>Android 16 (API 36) peripherals use their own GATT executor.</summary>
        private const int Android16SdkInt = 36;
        /// <summary>
        /// The adapter state and stale peripherals are checked only this often, so a stale interval
        /// below one second takes effect at the next tick.
        /// </summary>
        private static readonly TimeSpan MonitorInterval = TimeSpan.FromSeconds(1);

        public event EventHandler<BluetoothCentralStateChangedEventArgs> StateChanged;
        public event EventHandler<BluetoothCentralEventArgs> PeripheralsScanTimedOut;
        public event EventHandler<BluetoothPeripheralEventArgs> PeripheralAdded;
        public event EventHandler<BluetoothPeripheralEventArgs> PeripheralRemoved;

        private readonly object _sync = new object();
        /// <summary>
        /// Addresses compare case-insensitively, so "AA:BB:…" and "aa:bb:…" share one entry.
        /// </summary>
        private readonly Dictionary<string, IBluetoothPeripheral> _peripherals = new Dictionary<string, IBluetoothPeripheral>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The field holds the timer so it is not garbage collected while the central lives.
        /// </summary>
        private readonly Timer _monitor;
        private BluetoothCentralState _state;
        /// <summary>
        /// Identifies the current scan: callbacks compare their handler with it, and null means no
        /// scan runs.
        /// </summary>
        private ScanHandler _scan;
        private BluetoothLeScanner _scanner;
        /// <summary>
        /// Cancelled when the scan stops, so a pending timeout does not fire for a scan that is
        /// already gone.
        /// </summary>
        private CancellationTokenSource _scanTimeout;
        /// <summary>
        /// Null disables pruning of stale peripherals for this scan.
        /// </summary>
        private TimeSpan? _staleInterval;
        private DateTime _scanStarted;
        /// <summary>
        /// The permission request in flight, shared by concurrent callers; it is cleared when it
        /// completes.
        /// </summary>
        private Task<bool> _permissionRequest;
        /// <summary>
        /// Set from the result of the last request and read by ReadState to report Unauthorized.
        /// </summary>
        private bool _permissionRefused;

        public BluetoothCentral()
        {
            // The state is read before the timer starts, so State is meaningful right after
            // construction.
            _state = ReadState();
            // Timer ticks arrive on a pool thread; OnMonitor is posted to the main thread, so
            // pruning and its events happen there. The first tick comes one interval after
            // construction.
            _monitor = new Timer(_ => ThreadHelper.RunOnMainThread(OnMonitor), null, MonitorInterval, MonitorInterval);
        }

        /// <summary>
        /// The value last stored by UpdateState; it can lag the adapter by up to one monitor tick.
        /// </summary>
        public BluetoothCentralState State => _state;

        public bool IsScanning
        {
            get { lock (_sync) return _scan != null; }
        }

        /// <summary>
        /// Returns false without scanning when permission is refused, the adapter is not PoweredOn,
        /// no scanner exists, or StartScan throws.
        /// </summary>
        public async Task<bool> StartScanningForPeripheralsAsync(IList<Guid> serviceIdentifiers, TimeSpan? scanTimeoutInterval = null, TimeSpan? staleAdvertisementInterval = null)
        {
            if (!await EnsurePermissionsAsync())
            {
                return false;
            }
            // The permission result may have just moved the state into or out of Unauthorized, so
            // the state is refreshed before it is checked.
            UpdateState();
            var scanner = BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner;
            if (State != BluetoothCentralState.PoweredOn || scanner == null)
            {
                return false;
            }

            // Stopping first makes the old handler no longer current, so its late results are
            // ignored, and cancels its timeout.
            StopScanningForPeripherals();

            // Each Guid becomes one service UUID filter. A null or empty list gives no filters, so
            // Android reports every advertising device.
            var filters = (serviceIdentifiers ?? new List<Guid>())
                .Select(x => new ScanFilter.Builder().SetServiceUuid(ParcelUuid.FromString(x.ToString())).Build())
                .ToList();
            var settings = new ScanSettings.Builder().SetScanMode(ScanMode.LowLatency).Build();
            var scan = new ScanHandler(this);
            // Without a timeout interval no token source is made, and the scan runs until it is
            // stopped.
            var timeout = scanTimeoutInterval.HasValue ? new CancellationTokenSource() : null;
            // The fields are set before StartScan, so the very first callback already finds its
            // handler current.
            lock (_sync)
            {
                _scan = scan;
                _scanner = scanner;
                _scanTimeout = timeout;
                _staleInterval = staleAdvertisementInterval;
                _scanStarted = DateTime.Now;
            }

            try
            {
                scanner.StartScan(filters, settings, scan);
            }
            catch (Exception ex)
            {
                Log.Error("BluetoothCentral: could not start scan: " + ex.Message, ex);
                // Clears the fields just set, so IsScanning reads false again.
                StopScanningForPeripherals();
                return false;
            }

            if (timeout != null)
            {
                // The delay runs on the thread pool. Stopping the scan cancels it, and a cancelled
                // delay does nothing.
                _ = Task.Delay(scanTimeoutInterval.Value, timeout.Token).ContinueWith(t =>
                {
                    if (t.IsCanceled) return;
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        lock (_sync)
                        {
                            // A new scan may start after the delay ends but before this runs on
                            // the main thread. Example: scan A times out at 10 s while scan B
                            // started at 9.9 s; the check keeps A's timeout from stopping B.
                            if (_scan != scan) return;
                        }
                        StopScanningForPeripherals();
                        PeripheralsScanTimedOut?.Invoke(this, new BluetoothCentralEventArgs(this));
                    });
                }, TaskScheduler.Default);
            }
            return true;
        }

        /// <summary>
        /// True only when a scan was running. The fields are cleared under the lock first, so of
        /// two concurrent callers only one gets true.
        /// </summary>
        public bool StopScanningForPeripherals()
        {
            ScanHandler scan;
            BluetoothLeScanner scanner;
            lock (_sync)
            {
                scan = _scan;
                scanner = _scanner;
                _scanTimeout?.Cancel();
                _scan = null;
                _scanner = null;
                _scanTimeout = null;
            }
            if (scan == null)
            {
                return false;
            }
            try
            {
                // A failing StopScan is only logged; the scan still counts as stopped because its
                // fields are already cleared.
                scanner?.StopScan(scan);
            }
            catch (Exception ex)
            {
                Log.Warning("BluetoothCentral: stopping scan failed: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while scan results change the dictionary;
        /// disposed peripherals are left out.
        /// </summary>
        public IEnumerable<IBluetoothPeripheral> GetPeripherals()
        {
            lock (_sync)
            {
                return _peripherals.Values.Where(x => !x.IsDisposed).ToList();
            }
        }

        /// <summary>
        /// Valid means not disposed and still held in the dictionary; a peripheral replaced for the
        /// same address no longer counts.
        /// </summary>
        public bool IsPeripheralValid(IBluetoothPeripheral peripheral)
        {
            if (peripheral == null || peripheral.IsDisposed)
            {
                return false;
            }
            lock (_sync)
            {
                return _peripherals.Values.Contains(peripheral);
            }
        }

        /// <summary>
        /// Asks the activity for location and Bluetooth permissions; concurrent scans share one
        /// request.
        /// </summary>
        private async Task<bool> EnsurePermissionsAsync()
        {
            // Without a MainActivity no prompt can be shown, so only already granted permissions
            // count.
            var activity = CrossCurrentActivity.Current.Activity as MainActivity;
            if (activity == null)
            {
                return HasPermissions();
            }
            Task<bool> request;
            lock (_sync)
            {
                // ??= reuses a pending request; otherwise a new prompt is started on the main
                // thread.
                request = _permissionRequest ??= ThreadHelper.RunOnMainThreadAsync(() => activity.GetLocationCompatAsync());
            }
            bool granted;
            try
            {
                granted = await request;
            }
            catch (Exception ex)
            {
                Log.Error("BluetoothCentral: permission request failed: " + ex.Message, ex);
                granted = false;
            }
            lock (_sync)
            {
                // Only this caller's own request is cleared, so a newer one is not dropped; the
                // next call asks again.
                if (_permissionRequest == request) _permissionRequest = null;
                _permissionRefused = !granted;
            }
            UpdateState();
            return granted;
        }

        private static bool HasPermissions()
        {
            var context = CrossCurrentActivity.Current.AppContext;
            if (context == null)
            {
                return false;
            }
            var permissions = new List<string> { Manifest.Permission.AccessCoarseLocation };
            // Above API 30, that is Android 12 and later, scanning and connecting also need the
            // Bluetooth scan and connect permissions.
            if ((int)Build.VERSION.SdkInt > (int)BuildVersionCodes.R)
            {
                permissions.Add(Manifest.Permission.BluetoothScan);
                permissions.Add(Manifest.Permission.BluetoothConnect);
            }
            return permissions.All(x => ContextCompat.CheckSelfPermission(context, x) == Permission.Granted);
        }

        /// <summary>
        /// No adapter gives Unsupported, turning on or off gives Resetting, any other state that is
        /// not On gives PoweredOff. With the adapter On, the result depends on the permission flag.
        /// </summary>
        private BluetoothCentralState ReadState()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null)
            {
                return BluetoothCentralState.Unsupported;
            }
            switch (adapter.State)
            {
                case global::Android.Bluetooth.State.On:
                    break;
                case global::Android.Bluetooth.State.TurningOn:
                case global::Android.Bluetooth.State.TurningOff:
                    return BluetoothCentralState.Resetting;
                default:
                    return BluetoothCentralState.PoweredOff;
            }
            lock (_sync)
            {
                // A permission granted later, for example in system settings, clears the flag
                // here, so the next monitor tick returns to PoweredOn without a new prompt.
                if (_permissionRefused && HasPermissions())
                {
                    _permissionRefused = false;
                }
                return _permissionRefused ? BluetoothCentralState.Unauthorized : BluetoothCentralState.PoweredOn;
            }
        }

        /// <summary>
        /// Acts only on a change. Leaving PoweredOn stops any scan, and listeners get both the new
        /// and the old state.
        /// </summary>
        private void UpdateState()
        {
            var newState = ReadState();
            var oldState = _state;
            if (newState == oldState)
            {
                return;
            }
            _state = newState;
            if (newState != BluetoothCentralState.PoweredOn)
            {
                StopScanningForPeripherals();
            }
            ThreadHelper.RunOnMainThread(() => StateChanged?.Invoke(this, new BluetoothCentralStateChangedEventArgs(this, newState, oldState)));
        }

        /// <summary>
        /// Follows the adapter state and, once a scan has run for the stale interval, drops
        /// disconnected peripherals that stopped advertising.
        /// </summary>
        private void OnMonitor()
        {
            // Runs on every tick, even when no scan is running.
            UpdateState();

            List<KeyValuePair<string, IBluetoothPeripheral>> stale;
            lock (_sync)
            {
                // Pruning waits until the scan has run for a full stale interval, so peripherals
                // get a chance to advertise first. Example: with 10 s and a scan started 4 s ago,
                // nothing is removed.
                if (_scan == null || !_staleInterval.HasValue || DateTime.Now - _scanStarted < _staleInterval.Value)
                {
                    return;
                }
                var interval = _staleInterval.Value;
                // Removed are disposed peripherals and those that opt in, are disconnected, and
                // have no advertisement or only a stale one; connected peripherals are kept.
                stale = _peripherals
                    .Where(x => x.Value.IsDisposed ||
                                (x.Value.RemoveStaleAdvertisedData &&
                                 x.Value.State == BluetoothPeripheralState.Disconnected &&
                                 (x.Value.AdvertisedData == null || x.Value.AdvertisedData.IsStale(interval))))
                    .ToList();
                foreach (var item in stale)
                {
                    _peripherals.Remove(item.Key);
                }
            }
            // Events and Dispose run after the lock is released. Listeners hear of the removal
            // before the peripheral is disposed.
            foreach (var item in stale)
            {
                PeripheralRemoved?.Invoke(this, new BluetoothPeripheralEventArgs(item.Value));
                item.Value.Dispose();
            }
        }

        /// <summary>
        /// Called on the main thread by ScanHandler, only for the current scan.
        /// </summary>
        private void OnScanResult(ScanResult result)
        {
            var device = result?.Device;
            if (device == null)
            {
                return;
            }
            var advertisement = CreateAdvertisementData(result);

            IBluetoothPeripheral peripheral;
            bool added = false;
            lock (_sync)
            {
                // A new object is made when the address is unknown or its previous peripheral is
                // disposed; it overwrites that slot.
                if (!_peripherals.TryGetValue(device.Address, out peripheral) || peripheral.IsDisposed)
                {
                    peripheral = (int)Build.VERSION.SdkInt >= Android16SdkInt
                        ? new BluetoothPeripheralAndroid16(device, advertisement)
                        : new BluetoothPeripheral(device, advertisement);
                    _peripherals[device.Address] = peripheral;
                    added = true;
                }
            }

            if (added)
            {
                // Only a newly created peripheral is subscribed, so each one is subscribed once.
                peripheral.StateChanged += OnPeripheralStateChanged;
                PeripheralAdded?.Invoke(this, new BluetoothPeripheralEventArgs(peripheral));
            }
            else if (peripheral is BluetoothPeripheral p)
            {
                // An existing peripheral keeps its identity and only takes the new advertisement.
                // Peripherals of any other class get no update.
                p.AdvertisedData = advertisement;
            }
            else if (peripheral is BluetoothPeripheralAndroid16 p16)
            {
                p16.AdvertisedData = advertisement;
            }
        }

        /// <summary>
        /// A connected peripheral does not advertise; once it disconnects it counts as heard now,
        /// so it is not dropped as out of range before its next advertisement.
        /// </summary>
        private static void OnPeripheralStateChanged(object sender, BluetoothPeripheralStateChangedEventArgs e)
        {
            if (e.NewState == BluetoothPeripheralState.Disconnected && e.Peripheral.AdvertisedData != null)
            {
                e.Peripheral.AdvertisedData.TimeReceived = DateTime.Now;
            }
        }

        private static BluetoothPeripheralAdvertisementData CreateAdvertisementData(ScanResult result)
        {
            var record = result.ScanRecord;
            // Missing service UUIDs give an empty list; missing service data stays null.
            var serviceIdentifiers = record?.ServiceUuids?
                .Select(x => BluetoothHelper.ParseUniveralUniqueIdentifier(x.Uuid.ToString()))
                .ToList() ?? new List<Guid>();
            var serviceData = record?.ServiceData?
                .ToDictionary(x => BluetoothHelper.ParseUniveralUniqueIdentifier(x.Key.Uuid.ToString()), x => x.Value);
            // The name falls back to the one the Android device object holds when the record has
            // none.
            var name = record?.DeviceName ?? result.Device.Name;
            return new BluetoothPeripheralAdvertisementData(name, result.Rssi, serviceIdentifiers,
                ManufacturerData(record?.GetBytes()), serviceData);
        }

        /// <summary>
        /// The bytes of the first manufacturer specific AD structure (type 0xFF) after its two-byte
        /// company identifier, or null.
        /// </summary>
        private static byte[] ManufacturerData(byte[] advertisement)
        {
            if (advertisement == null)
            {
                return null;
            }
            var i = 0;
            while (i < advertisement.Length)
            {
                // Each AD structure is a length byte followed by that many bytes: the type byte,
                // then the data.
                int length = advertisement[i];
                // A zero length ends the walk, as does a structure that would run past the end of
                // the array.
                if (length == 0 || i + length >= advertisement.Length)
                {
                    break;
                }
                // A length of at least 3 means a type byte plus at least two data bytes.
                if (advertisement[i + 1] == 0xFF && length >= 3)
                {
                    // Example: for 02 01 06 05 FF AA BB CC DD, the walk skips the first structure,
                    // reaches i = 3 with length 5, and returns AA BB CC DD, the four bytes after
                    // the FF type byte.
                    return advertisement.Skip(i + 2).Take(length - 1).ToArray();
                }
                // Moves past the length byte and the structure it counts.
                i += length + 1;
            }
            return null;
        }

        /// <summary>
        /// Each handler belongs to one scan; the central compares it by reference with _scan.
        /// </summary>
        private sealed class ScanHandler : ScanCallback
        {
            private readonly BluetoothCentral _central;

            public ScanHandler(BluetoothCentral central)
            {
                _central = central;
            }

            /// <summary>
            /// The callback comes from an Android thread. Results can still arrive after the scan
            /// is stopped or replaced, so they are checked again on the main thread.
            /// </summary>
            public override void OnScanResult([global::Android.Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
            {
                ThreadHelper.RunOnMainThread(() =>
                {
                    if (_central.IsCurrentScan(this))
                    {
                        _central.OnScanResult(result);
                    }
                });
            }

            public override void OnBatchScanResults(IList<ScanResult> results)
            {
                // Batched results are handled one by one, like single results; a null list counts
                // as empty.
                foreach (var result in results ?? new List<ScanResult>())
                {
                    OnScanResult(ScanCallbackType.AllMatches, result);
                }
            }

            public override void OnScanFailed([global::Android.Runtime.GeneratedEnum] ScanFailure errorCode)
            {
                Log.Error("BluetoothCentral: scan failed: " + errorCode);
                ThreadHelper.RunOnMainThread(() =>
                {
                    // Only a failure of the current scan clears it. No event is raised; IsScanning
                    // simply turns false.
                    if (_central.IsCurrentScan(this))
                    {
                        _central.StopScanningForPeripherals();
                    }
                });
            }
        }

        private bool IsCurrentScan(ScanHandler scan)
        {
            lock (_sync) return _scan == scan;
        }
    }
}
