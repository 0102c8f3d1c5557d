// Stand-in for Mono.Android: Android.Bluetooth.LE scanner reporting the peripherals registered in Simulation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;

namespace Android.Bluetooth.LE
{
	public enum ScanCallbackType { AllMatches = 1, FirstMatch = 2, MatchLost = 4 }

	public enum ScanFailure { AlreadyStarted = 1, ApplicationRegistrationFailed = 2, InternalError = 3, FeatureUnsupported = 4 }

	public enum ScanMode { Opportunistic = -1, LowPower = 0, Balanced = 1, LowLatency = 2 }

	public class ScanCallback : Java.Lang.Object
	{
		public virtual void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
		public virtual void OnBatchScanResults(IList<ScanResult> results) { }
		public virtual void OnScanFailed([GeneratedEnum] ScanFailure errorCode) { }
	}

	public sealed class ScanResult : Java.Lang.Object
	{
		internal ScanResult(BluetoothDevice device, ScanRecord record, int rssi, long timestampNanos, bool connectable)
		{
			Device = device; ScanRecord = record; Rssi = rssi; TimestampNanos = timestampNanos; IsConnectable = connectable;
		}

		public BluetoothDevice Device { get; }
		public ScanRecord ScanRecord { get; }
		public int Rssi { get; }
		public long TimestampNanos { get; }
		public bool IsConnectable { get; }
	}

	/// <summary>One advertisement; GetBytes() gives it in the over-the-air AD structure format.</summary>
	public sealed class ScanRecord : Java.Lang.Object
	{
		readonly byte[] _bytes;
		readonly IDictionary<int, byte[]> _manufacturer;

		internal ScanRecord(string name, IList<ParcelUuid> serviceUuids, IDictionary<int, byte[]> manufacturer, IDictionary<ParcelUuid, byte[]> serviceData, int txPower)
		{
			DeviceName = name;
			ServiceUuids = serviceUuids;
			_manufacturer = manufacturer ?? new Dictionary<int, byte[]>();
			ServiceData = serviceData ?? new Dictionary<ParcelUuid, byte[]>();
			TxPowerLevel = txPower;
			// AdvertiseFlags is the same fixed value for every peripheral, because the simulation
			// supplies none of its own.
			AdvertiseFlags = 0x06;
			_bytes = Encode();
		}

		public string DeviceName { get; }
		public IList<ParcelUuid> ServiceUuids { get; }
		public IDictionary<ParcelUuid, byte[]> ServiceData { get; }
		public int TxPowerLevel { get; }
		public int AdvertiseFlags { get; }

		public byte[] GetBytes() => (byte[])_bytes.Clone();
		public byte[] GetManufacturerSpecificData(int manufacturerId) => _manufacturer.TryGetValue(manufacturerId, out var d) ? d : null;
		public byte[] GetServiceData(ParcelUuid serviceDataUuid) => ServiceData.TryGetValue(serviceDataUuid, out var d) ? d : null;

		byte[] Encode()
		{
			var ms = new MemoryStream();
			void Field(byte type, byte[] data)
			{
				ms.WriteByte((byte)(data.Length + 1));
				ms.WriteByte(type);
				ms.Write(data, 0, data.Length);
			}
			Field(0x01, new[] { (byte)AdvertiseFlags });
			if (ServiceUuids != null && ServiceUuids.Count > 0)
			{
				var shortIds = ServiceUuids.Where(u => IsShort(u.Uuid)).SelectMany(u => ShortBytes(u.Uuid)).ToArray();
				var longIds = ServiceUuids.Where(u => !IsShort(u.Uuid)).SelectMany(u => LongBytes(u.Uuid)).ToArray();
				if (shortIds.Length > 0) Field(0x03, shortIds);
				if (longIds.Length > 0) Field(0x07, longIds);
			}
			if (!string.IsNullOrEmpty(DeviceName)) Field(0x09, Encoding.UTF8.GetBytes(DeviceName));
			if (TxPowerLevel != int.MinValue) Field(0x0A, new[] { unchecked((byte)(sbyte)TxPowerLevel) });
			foreach (var kv in ServiceData)
			{
				var id = IsShort(kv.Key.Uuid) ? ShortBytes(kv.Key.Uuid) : LongBytes(kv.Key.Uuid);
				Field(IsShort(kv.Key.Uuid) ? (byte)0x16 : (byte)0x21, id.Concat(kv.Value ?? Array.Empty<byte>()).ToArray());
			}
			foreach (var kv in _manufacturer)
				Field(0xFF, new[] { (byte)(kv.Key & 0xFF), (byte)((kv.Key >> 8) & 0xFF) }.Concat(kv.Value ?? Array.Empty<byte>()).ToArray());
			return ms.ToArray();
		}

		static bool IsShort(Java.Util.UUID uuid)
		{
			var s = uuid.ToString();
			return s.StartsWith("0000", StringComparison.Ordinal) && s.EndsWith("-0000-1000-8000-00805f9b34fb", StringComparison.Ordinal);
		}

		static byte[] ShortBytes(Java.Util.UUID uuid)
		{
			var v = Convert.ToInt32(uuid.ToString().Substring(4, 4), 16);
			return new[] { (byte)(v & 0xFF), (byte)(v >> 8) };
		}

		static byte[] LongBytes(Java.Util.UUID uuid)
		{
			var bigEndian = Convert.FromHexString(uuid.ToString().Replace("-", ""));
			Array.Reverse(bigEndian);
			return bigEndian;
		}
	}

	public sealed class ScanFilter : Java.Lang.Object
	{
		ScanFilter() { }

		public ParcelUuid ServiceUuid { get; private set; }
		public string DeviceAddress { get; private set; }
		public string DeviceName { get; private set; }

		internal bool Matches(SimulatedPeripheral p) =>
			(ServiceUuid == null || p.AdvertisedServiceUuids.Contains(ServiceUuid.Uuid)) &&
			(DeviceAddress == null || string.Equals(DeviceAddress, p.Address, StringComparison.OrdinalIgnoreCase)) &&
			(DeviceName == null || DeviceName == p.Name);

		public class Builder : Java.Lang.Object
		{
			readonly ScanFilter _filter = new ScanFilter();
			public Builder SetServiceUuid(ParcelUuid serviceUuid) { _filter.ServiceUuid = serviceUuid; return this; }
			/// <summary>
			/// SetDeviceAddress accepts any string and Matches compares it ignoring case, while
			/// Android's builder throws IllegalArgumentException for an address that is not a valid
			/// uppercase MAC.
			/// </summary>
			public Builder SetDeviceAddress(string deviceAddress) { _filter.DeviceAddress = deviceAddress; return this; }
			public Builder SetDeviceName(string deviceName) { _filter.DeviceName = deviceName; return this; }
			public ScanFilter Build() => _filter;
		}
	}

	public sealed class ScanSettings : Java.Lang.Object
	{
		ScanSettings() { }

		public ScanMode ScanMode { get; private set; } = ScanMode.LowPower;

		public class Builder : Java.Lang.Object
		{
			readonly ScanSettings _settings = new ScanSettings();
			public Builder SetScanMode(ScanMode scanMode) { _settings.ScanMode = scanMode; return this; }
			public ScanSettings Build() => _settings;
		}
	}

	/// <summary>While a scan runs, each advertising peripheral in Simulation is reported every AdvertisingInterval.</summary>
	public sealed class BluetoothLeScanner : Java.Lang.Object
	{
		readonly Dictionary<ScanCallback, CancellationTokenSource> _scans = new Dictionary<ScanCallback, CancellationTokenSource>();
		readonly Random _random = new Random();

		internal BluetoothLeScanner() { }

		public void StartScan(ScanCallback callback) => StartScan(null, null, callback);

		/// <summary>
		/// settings is never read, so whatever the scan mode, each advertising peripheral that
		/// passes the filters is reported once per AdvertisingInterval, and filters can only test
		/// service UUID, address and name.
		/// </summary>
		public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
		{
			var cts = new CancellationTokenSource();
			lock (_scans)
			{
				if (_scans.ContainsKey(callback))
				{
					Task.Run(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
					return;
				}
				_scans[callback] = cts;
			}
			var filterList = filters?.ToList() ?? new List<ScanFilter>();
			Task.Run(async () => {
				while (!cts.IsCancellationRequested)
				{
					foreach (var p in Simulation.Peripherals)
					{
						if (cts.IsCancellationRequested || !Simulation.AdapterEnabled) break;
						if (!p.IsAdvertising || (filterList.Count > 0 && !filterList.Any(f => f.Matches(p)))) continue;
						try { callback.OnScanResult(ScanCallbackType.AllMatches, MakeResult(p)); }
						catch (Exception ex) { Console.Error.WriteLine("[bluetooth] scan callback failed: " + ex); }
					}
					try { await Task.Delay(Simulation.AdvertisingInterval, cts.Token).ConfigureAwait(false); }
					catch (OperationCanceledException) { }
				}
			});
		}

		public void StopScan(ScanCallback callback)
		{
			lock (_scans)
			{
				if (_scans.Remove(callback, out var cts)) cts.Cancel();
			}
		}

		ScanResult MakeResult(SimulatedPeripheral p)
		{
			int jitter;
			lock (_random) jitter = _random.Next(-3, 4);
			var serviceData = p.ServiceData?.ToDictionary(kv => new ParcelUuid(kv.Key), kv => kv.Value);
			var record = new ScanRecord(p.Name, p.AdvertisedServiceUuids.Select(u => new ParcelUuid(u)).ToList(), p.ManufacturerData, serviceData, p.TxPowerLevel);
			return new ScanResult(Simulation.Device(p.Address), record, p.Rssi + jitter, (long)(System.Diagnostics.Stopwatch.GetTimestamp() * (1e9 / System.Diagnostics.Stopwatch.Frequency)), p.Connectable);
		}
	}
}
