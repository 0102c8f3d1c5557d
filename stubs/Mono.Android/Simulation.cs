// Stand-in for Mono.Android: the registry of simulated Bluetooth LE peripherals behind Android.Bluetooth.
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Util;

namespace Android.Bluetooth
{
	/// <summary>
	/// Seam: the peripherals the adapter's LE scanner reports and ConnectGatt reaches. Register a
	/// SimulatedPeripheral to make it advertise; unregister it to take it out of range.
	/// </summary>
	public static partial class Simulation
	{
		static readonly object s_lock = new object();
		static readonly List<SimulatedPeripheral> s_peripherals = new List<SimulatedPeripheral>();
		static readonly Dictionary<string, BluetoothDevice> s_devices = new Dictionary<string, BluetoothDevice>(StringComparer.OrdinalIgnoreCase);
		static bool s_enabled = true;

		public static TimeSpan AdvertisingInterval { get; set; } = TimeSpan.FromSeconds(1);
		public static TimeSpan ConnectDelay { get; set; } = TimeSpan.FromMilliseconds(100);
		public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(5);

		/// <summary>Adapter on/off; switching off drops every link.</summary>
		public static bool AdapterEnabled
		{
			get { lock (s_lock) return s_enabled; }
			set
			{
				lock (s_lock) s_enabled = value;
				if (!value) foreach (var p in Peripherals) p.DropConnections();
			}
		}

		public static IReadOnlyList<SimulatedPeripheral> Peripherals { get { lock (s_lock) return s_peripherals.ToList(); } }

		public static void Register(SimulatedPeripheral peripheral)
		{
			lock (s_lock)
			{
				s_peripherals.RemoveAll(p => string.Equals(p.Address, peripheral.Address, StringComparison.OrdinalIgnoreCase));
				s_peripherals.Add(peripheral);
			}
		}

		public static void Unregister(string address)
		{
			var p = Find(address);
			if (p == null) return;
			lock (s_lock) s_peripherals.Remove(p);
			p.DropConnections();
		}

		public static void Clear()
		{
			foreach (var p in Peripherals) Unregister(p.Address);
		}

		public static SimulatedPeripheral Find(string address)
		{
			lock (s_lock) return s_peripherals.FirstOrDefault(p => string.Equals(p.Address, address, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>One BluetoothDevice object per address.</summary>
		public static BluetoothDevice Device(string address)
		{
			if (!BluetoothAddress.IsValid(address)) throw new ArgumentException(address + " is not a valid Bluetooth address");
			lock (s_lock)
			{
				if (!s_devices.TryGetValue(address, out var device))
					s_devices[address] = device = new BluetoothDevice(address.ToUpperInvariant());
				return device;
			}
		}

		static class BluetoothAddress
		{
			/// <summary>
			/// Lower-case hex digits pass here as well as upper-case, unlike Android's
			/// BluetoothAdapter.checkBluetoothAddress, which accepts only upper-case letters;
			/// Device then stores the address upper-cased.
			/// </summary>
			public static bool IsValid(string address) =>
				address != null && address.Length == 17 && address.Split(':').All(p => p.Length == 2 && Uri.IsHexDigit(p[0]) && Uri.IsHexDigit(p[1]));
		}
	}

	/// <summary>
	/// A peripheral in the simulation: its GATT table (Services), what it advertises, and how it
	/// answers reads and writes. The On* hooks run on a background thread, one request at a time
	/// per connection. Notify pushes a value to every subscribed connection.
	/// </summary>
	public abstract class SimulatedPeripheral
	{
		readonly object _sync = new object();
		readonly List<BluetoothGatt> _links = new List<BluetoothGatt>();
		readonly Dictionary<BluetoothGatt, HashSet<BluetoothGattCharacteristic>> _subscriptions = new Dictionary<BluetoothGatt, HashSet<BluetoothGattCharacteristic>>();

		protected SimulatedPeripheral(string address, string name)
		{
			Address = address.ToUpperInvariant();
			Name = name;
		}

		public string Address { get; }
		public string Name { get; protected set; }
		public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

		public virtual int Rssi => -55;
		public virtual bool Connectable => true;
		public virtual bool IsAdvertising => ConnectionCount == 0;
		public virtual IList<UUID> AdvertisedServiceUuids => Services.Where(s => s.Type == GattServiceType.Primary).Select(s => s.Uuid).ToList();
		public virtual IDictionary<int, byte[]> ManufacturerData => null;
		public virtual IDictionary<UUID, byte[]> ServiceData => null;
		public virtual int TxPowerLevel => int.MinValue;

		public int ConnectionCount { get { lock (_sync) return _links.Count; } }

		/// <summary>"0000XXXX-0000-1000-8000-00805f9b34fb" for a 16-bit SIG number.</summary>
		public static UUID Uuid16(int value) => UUID.FromString($"0000{value:x4}-0000-1000-8000-00805f9b34fb");

		protected BluetoothGattService AddService(UUID uuid)
		{
			var service = new BluetoothGattService(uuid, GattServiceType.Primary);
			Services.Add(service);
			return service;
		}

		/// <summary>Adds a characteristic (with a CCCD when it can notify or indicate).</summary>
		protected BluetoothGattCharacteristic AddCharacteristic(BluetoothGattService service, UUID uuid, GattProperty properties, byte[] initialValue = null)
		{
			var c = new BluetoothGattCharacteristic(uuid, properties, GattPermission.Read | GattPermission.Write);
			if ((properties & (GattProperty.Notify | GattProperty.Indicate)) != 0)
			{
				var cccd = new BluetoothGattDescriptor(BluetoothGattDescriptor.ClientCharacteristicConfiguration, GattDescriptorPermission.Read | GattDescriptorPermission.Write);
				cccd.SetValue(new byte[] { 0, 0 });
				c.AddDescriptor(cccd);
			}
			c.SetValue(initialValue);
			service.AddCharacteristic(c);
			return c;
		}

		protected internal virtual GattStatus OnRead(BluetoothGattCharacteristic characteristic, out byte[] value)
		{
			value = characteristic.GetValue();
			return GattStatus.Success;
		}

		protected internal virtual GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value, bool withoutResponse)
		{
			characteristic.SetValue(value);
			return GattStatus.Success;
		}

		protected internal virtual byte[] OnDescriptorRead(BluetoothGattDescriptor descriptor) => descriptor.GetValue();

		protected internal virtual GattStatus OnDescriptorWrite(BluetoothGattDescriptor descriptor, byte[] value) => GattStatus.Success;

		protected virtual void OnConnected() { }
		protected virtual void OnDisconnected() { }
		protected virtual void OnSubscriptionChanged(BluetoothGattCharacteristic characteristic, bool subscribed) { }

		/// <summary>True when some connected central enabled notifications/indications on it.</summary>
		public bool IsSubscribed(BluetoothGattCharacteristic characteristic)
		{
			lock (_sync) return _subscriptions.Values.Any(s => s.Contains(characteristic));
		}

		/// <summary>Sets the value and sends it to every connection that subscribed to it.</summary>
		public void Notify(BluetoothGattCharacteristic characteristic, byte[] value)
		{
			characteristic.SetValue(value);
			List<BluetoothGatt> targets;
			lock (_sync) targets = _subscriptions.Where(kv => kv.Value.Contains(characteristic)).Select(kv => kv.Key).ToList();
			foreach (var gatt in targets) gatt.Notify(characteristic, value);
		}

		/// <summary>The peripheral ends every link (as when it is switched off or out of range).</summary>
		public void DropConnections()
		{
			List<BluetoothGatt> links;
			lock (_sync) links = _links.ToList();
			foreach (var gatt in links) gatt.Drop((GattStatus)8);
		}

		internal void Attach(BluetoothGatt gatt)
		{
			lock (_sync) { if (_links.Contains(gatt)) return; _links.Add(gatt); }
			OnConnected();
		}

		internal void Detach(BluetoothGatt gatt)
		{
			bool removed;
			List<BluetoothGattCharacteristic> lost;
			lock (_sync)
			{
				removed = _links.Remove(gatt);
				lost = _subscriptions.TryGetValue(gatt, out var set) ? set.ToList() : new List<BluetoothGattCharacteristic>();
				_subscriptions.Remove(gatt);
			}
			foreach (var c in lost) if (!IsSubscribed(c)) OnSubscriptionChanged(c, false);
			if (removed) OnDisconnected();
		}

		internal void SetSubscription(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, bool subscribed)
		{
			bool before, after;
			lock (_sync)
			{
				before = _subscriptions.Values.Any(s => s.Contains(characteristic));
				if (!_subscriptions.TryGetValue(gatt, out var set)) _subscriptions[gatt] = set = new HashSet<BluetoothGattCharacteristic>();
				if (subscribed) set.Add(characteristic); else set.Remove(characteristic);
				after = _subscriptions.Values.Any(s => s.Contains(characteristic));
			}
			if (before != after) OnSubscriptionChanged(characteristic, after);
		}
	}
}
