// Stand-in for Mono.Android: Android.Bluetooth (adapter, manager, device, GATT client) over the simulated peripherals of Simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Java.Util;

namespace Android.Bluetooth
{
	public enum GattStatus
	{
		Success = 0, ReadNotPermitted = 2, WriteNotPermitted = 3, InsufficientAuthentication = 5, RequestNotSupported = 6,
		InvalidOffset = 7, InvalidAttributeLength = 13, InsufficientEncryption = 15, ConnectionCongested = 143, Failure = 257,
	}

	public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

	public enum ProfileType { Gatt = 7, GattServer = 8 }

	public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }

	public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

	public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }

	public enum BluetoothTransports { Auto = 0, Bredr = 1, Le = 2 }

	[Flags]
	public enum GattProperty { Broadcast = 1, Read = 2, WriteNoResponse = 4, Write = 8, Notify = 16, Indicate = 32, SignedWrite = 64, ExtendedProps = 128 }

	[Flags]
	public enum GattPermission { Read = 1, ReadEncrypted = 2, Write = 16, WriteEncrypted = 32 }

	[Flags]
	public enum GattDescriptorPermission { Read = 1, ReadEncrypted = 2, Write = 16, WriteEncrypted = 32 }

	public enum GattWriteType { NoResponse = 1, Default = 2, Signed = 4 }

	public enum GattServiceType { Primary = 0, Secondary = 1 }

	public sealed class BluetoothManager : Java.Lang.Object
	{
		internal static readonly BluetoothManager Instance = new BluetoothManager();

		public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

		/// <summary>
		/// The profile argument is ignored: any simulated peripheral with at least one attached
		/// client counts as connected, whichever profile is asked for.
		/// </summary>
		public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) =>
			Simulation.Peripherals.Where(p => p.ConnectionCount > 0).Select(p => Simulation.Device(p.Address)).ToList();

		public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) =>
			Simulation.Find(device.Address)?.ConnectionCount > 0 ? ProfileState.Connected : ProfileState.Disconnected;
	}

	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		static readonly BluetoothAdapter s_default = new BluetoothAdapter();
		readonly Android.Bluetooth.LE.BluetoothLeScanner _scanner = new Android.Bluetooth.LE.BluetoothLeScanner();

		BluetoothAdapter() { }

		public static BluetoothAdapter DefaultAdapter => s_default;

		public string Address => "02:00:00:00:00:00";
		public string Name => "CYMENIA host";
		public bool IsEnabled => Simulation.AdapterEnabled;
		public State State => IsEnabled ? State.On : State.Off;

		/// <summary>Null while the adapter is off, as on Android.</summary>
		public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner => IsEnabled ? _scanner : null;

		/// <summary>
		/// Enable and Disable flip the simulated adapter at once and always return true, so State
		/// never passes through TurningOn or TurningOff as it does on Android, where the change is
		/// asynchronous.
		/// </summary>
		public bool Enable() { Simulation.AdapterEnabled = true; return true; }
		public bool Disable() { Simulation.AdapterEnabled = false; return true; }
	}

	public sealed class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(string address) { Address = address; }

		public string Address { get; }
		public string Name => Simulation.Find(Address)?.Name;
		/// <summary>
		/// Type is always Le and BondState always None here, whatever the peripheral, so bonding
		/// never takes place.
		/// </summary>
		public BluetoothDeviceType Type => BluetoothDeviceType.Le;
		public Bond BondState => Bond.None;

		public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) =>
			ConnectGatt(context, autoConnect, callback, BluetoothTransports.Auto);

		/// <summary>Starts connecting at once; the result comes through callback.OnConnectionStateChange.</summary>
		public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
		{
			if (callback == null) throw new ArgumentNullException(nameof(callback));
			// autoConnect and transport are not used: a missing or non-connectable peripheral
			// always ends in status 133 after ConnectTimeout, whereas on Android autoConnect true
			// keeps waiting for the device instead of timing out.
			var gatt = new BluetoothGatt(this, callback);
			gatt.Connect();
			return gatt;
		}

		public override bool Equals(object obj) => obj is BluetoothDevice d && d.Address == Address;
		public override int GetHashCode() => Address.GetHashCode();
		public override string ToString() => Address;
	}

	public class BluetoothGattCallback : Java.Lang.Object
	{
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
		public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
		public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
		public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
		public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
		public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
		public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
		public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status) { }
		public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status) { }
	}

	public class BluetoothGattService : Java.Lang.Object
	{
		readonly List<BluetoothGattCharacteristic> _characteristics = new List<BluetoothGattCharacteristic>();

		public BluetoothGattService(UUID uuid, GattServiceType serviceType) { Uuid = uuid; Type = serviceType; }

		public UUID Uuid { get; }
		public GattServiceType Type { get; }
		public IList<BluetoothGattCharacteristic> Characteristics => _characteristics.AsReadOnly();

		public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			characteristic.Service = this;
			_characteristics.Add(characteristic);
			return true;
		}

		public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => _characteristics.FirstOrDefault(c => c.Uuid == uuid);

		internal BluetoothGattService CloneForClient()
		{
			var copy = new BluetoothGattService(Uuid, Type);
			foreach (var c in _characteristics) copy.AddCharacteristic(c.CloneForClient());
			return copy;
		}
	}

	public class BluetoothGattCharacteristic : Java.Lang.Object
	{
		readonly List<BluetoothGattDescriptor> _descriptors = new List<BluetoothGattDescriptor>();
		readonly object _sync = new object();
		byte[] _value;

		public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
		{
			Uuid = uuid;
			Properties = properties;
			Permissions = permissions;
			WriteType = (properties & GattProperty.WriteNoResponse) != 0 && (properties & GattProperty.Write) == 0 ? GattWriteType.NoResponse : GattWriteType.Default;
		}

		public UUID Uuid { get; }
		public GattProperty Properties { get; }
		public GattPermission Permissions { get; }
		public GattWriteType WriteType { get; set; }
		public BluetoothGattService Service { get; internal set; }
		public IList<BluetoothGattDescriptor> Descriptors => _descriptors.AsReadOnly();

		/// <summary>The peripheral's own characteristic this client copy stands for (null on the peripheral side).</summary>
		internal BluetoothGattCharacteristic Origin { get; private set; }

		public bool AddDescriptor(BluetoothGattDescriptor descriptor)
		{
			descriptor.Characteristic = this;
			_descriptors.Add(descriptor);
			return true;
		}

		public BluetoothGattDescriptor GetDescriptor(UUID uuid) => _descriptors.FirstOrDefault(d => d.Uuid == uuid);

		public byte[] GetValue() { lock (_sync) return _value; }

		public bool SetValue(byte[] value)
		{
			lock (_sync) _value = value == null ? null : (byte[])value.Clone();
			return true;
		}

		internal BluetoothGattCharacteristic CloneForClient()
		{
			var copy = new BluetoothGattCharacteristic(Uuid, Properties, Permissions) { Origin = this };
			foreach (var d in _descriptors) copy.AddDescriptor(d.CloneForClient());
			return copy;
		}
	}

	public class BluetoothGattDescriptor : Java.Lang.Object
	{
		public static readonly IList<byte> EnableNotificationValue = Array.AsReadOnly(new byte[] { 0x01, 0x00 });
		public static readonly IList<byte> EnableIndicationValue = Array.AsReadOnly(new byte[] { 0x02, 0x00 });
		public static readonly IList<byte> DisableNotificationValue = Array.AsReadOnly(new byte[] { 0x00, 0x00 });

		/// <summary>Client Characteristic Configuration.</summary>
		public static readonly UUID ClientCharacteristicConfiguration = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

		readonly object _sync = new object();
		byte[] _value;

		public BluetoothGattDescriptor(UUID uuid, GattDescriptorPermission permissions) { Uuid = uuid; Permissions = permissions; }

		public UUID Uuid { get; }
		public GattDescriptorPermission Permissions { get; }
		public BluetoothGattCharacteristic Characteristic { get; internal set; }
		internal BluetoothGattDescriptor Origin { get; private set; }

		public byte[] GetValue() { lock (_sync) return _value; }

		public bool SetValue(byte[] value)
		{
			lock (_sync) _value = value == null ? null : (byte[])value.Clone();
			return true;
		}

		internal BluetoothGattDescriptor CloneForClient()
		{
			var copy = new BluetoothGattDescriptor(Uuid, Permissions) { Origin = this };
			copy.SetValue(GetValue());
			return copy;
		}
	}

	/// <summary>
	/// A GATT client connection to one simulated peripheral. Every request returns at once and its
	/// result arrives on the callback, in order, on a background thread.
	/// </summary>
	public sealed class BluetoothGatt : Java.Lang.Object
	{
		readonly BluetoothGattCallback _callback;
		readonly SerialQueue _queue = new SerialQueue();
		readonly object _sync = new object();
		readonly HashSet<BluetoothGattCharacteristic> _notifying = new HashSet<BluetoothGattCharacteristic>();
		List<BluetoothGattService> _services = new List<BluetoothGattService>();
		ProfileState _state = ProfileState.Disconnected;
		SimulatedPeripheral _peripheral;
		bool _closed;
		int _attempt;

		internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
		{
			Device = device;
			_callback = callback;
		}

		public BluetoothDevice Device { get; }

		public IList<BluetoothGattService> Services { get { lock (_sync) return _services.ToList(); } }

		internal ProfileState ConnectionState { get { lock (_sync) return _state; } }

		public BluetoothGattService GetService(UUID uuid) => Services.FirstOrDefault(s => s.Uuid == uuid);

		public bool Connect()
		{
			int attempt;
			lock (_sync)
			{
				if (_closed) return false;
				if (_state == ProfileState.Connected || _state == ProfileState.Connecting) return true;
				_state = ProfileState.Connecting;
				attempt = ++_attempt;
			}
			var peripheral = Simulation.AdapterEnabled ? Simulation.Find(Device.Address) : null;
			if (peripheral != null && peripheral.Connectable)
			{
				_queue.Post(Simulation.ConnectDelay, () => {
					lock (_sync)
					{
						if (_closed || _state != ProfileState.Connecting || attempt != _attempt) return;
						_state = ProfileState.Connected;
						_peripheral = peripheral;
					}
					peripheral.Attach(this);
					Deliver(cb => cb.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected));
				});
			}
			else
			{
				// Nobody answers: Android gives up with GATT_ERROR (133).
				_queue.Post(Simulation.ConnectTimeout, () => {
					lock (_sync)
					{
						if (_closed || _state != ProfileState.Connecting || attempt != _attempt) return;
						_state = ProfileState.Disconnected;
					}
					Deliver(cb => cb.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected));
				});
			}
			return true;
		}

		public void Disconnect() => Drop(GattStatus.Success);

		/// <summary>Ends the link; status Success for a local disconnect, another code when the peripheral went away.</summary>
		internal void Drop(GattStatus status)
		{
			SimulatedPeripheral peripheral;
			lock (_sync)
			{
				if (_state == ProfileState.Disconnected) return;
				_state = ProfileState.Disconnected;
				_attempt++;
				peripheral = _peripheral;
				_peripheral = null;
				_notifying.Clear();
			}
			peripheral?.Detach(this);
			_queue.Post(TimeSpan.Zero, () => Deliver(cb => cb.OnConnectionStateChange(this, status, ProfileState.Disconnected)));
		}

		public void Close()
		{
			SimulatedPeripheral peripheral;
			lock (_sync)
			{
				_closed = true;
				_state = ProfileState.Disconnected;
				peripheral = _peripheral;
				_peripheral = null;
			}
			peripheral?.Detach(this);
		}

		public bool DiscoverServices()
		{
			var peripheral = Connected();
			if (peripheral == null) return false;
			_queue.Post(TimeSpan.Zero, () => {
				var services = peripheral.Services.Select(s => s.CloneForClient()).ToList();
				lock (_sync) _services = services;
				Deliver(cb => cb.OnServicesDiscovered(this, GattStatus.Success));
			});
			return true;
		}

		/// <summary>
		/// Requests are only queued here, so a second read or write can be issued before the first
		/// one's callback and each one is answered in turn; Android allows one outstanding GATT
		/// operation per connection and returns false while it is busy.
		/// </summary>
		public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			var peripheral = Connected();
			if (peripheral == null || !Owns(characteristic) || (characteristic.Properties & GattProperty.Read) == 0) return false;
			_queue.Post(TimeSpan.Zero, () => {
				var status = Run(() => {
					var s = peripheral.OnRead(characteristic.Origin, out var v);
					return (s, v);
				});
				if (status.Item1 == GattStatus.Success) characteristic.SetValue(status.Item2);
				Deliver(cb => cb.OnCharacteristicRead(this, characteristic, status.Item1));
			});
			return true;
		}

		public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			var peripheral = Connected();
			if (peripheral == null || !Owns(characteristic) || (characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0) return false;
			var value = characteristic.GetValue() ?? Array.Empty<byte>();
			var withoutResponse = characteristic.WriteType == GattWriteType.NoResponse;
			_queue.Post(TimeSpan.Zero, () => {
				var status = Run(() => (peripheral.OnWrite(characteristic.Origin, value, withoutResponse), (byte[])null)).Item1;
				Deliver(cb => cb.OnCharacteristicWrite(this, characteristic, status));
			});
			return true;
		}

		public bool ReadDescriptor(BluetoothGattDescriptor descriptor)
		{
			var peripheral = Connected();
			if (peripheral == null || descriptor?.Origin == null || !Owns(descriptor.Characteristic)) return false;
			_queue.Post(TimeSpan.Zero, () => {
				var result = Run(() => (GattStatus.Success, peripheral.OnDescriptorRead(descriptor.Origin)));
				if (result.Item1 == GattStatus.Success) descriptor.SetValue(result.Item2);
				Deliver(cb => cb.OnDescriptorRead(this, descriptor, result.Item1));
			});
			return true;
		}

		public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
		{
			var peripheral = Connected();
			if (peripheral == null || descriptor?.Origin == null || !Owns(descriptor.Characteristic)) return false;
			var value = descriptor.GetValue() ?? Array.Empty<byte>();
			_queue.Post(TimeSpan.Zero, () => {
				var status = Run(() => (peripheral.OnDescriptorWrite(descriptor.Origin, value), (byte[])null)).Item1;
				if (status == GattStatus.Success && descriptor.Uuid == BluetoothGattDescriptor.ClientCharacteristicConfiguration)
					peripheral.SetSubscription(this, descriptor.Characteristic.Origin, value.Length > 0 && (value[0] & 0x03) != 0);
				Deliver(cb => cb.OnDescriptorWrite(this, descriptor, status));
			});
			return true;
		}

		public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
		{
			if (!Owns(characteristic)) return false;
			lock (_sync)
			{
				if (enable) _notifying.Add(characteristic);
				else _notifying.Remove(characteristic);
			}
			return true;
		}

		public bool ReadRemoteRssi()
		{
			var peripheral = Connected();
			if (peripheral == null) return false;
			_queue.Post(TimeSpan.Zero, () => Deliver(cb => cb.OnReadRemoteRssi(this, peripheral.Rssi, GattStatus.Success)));
			return true;
		}

		/// <summary>A notification or indication from the peripheral for its characteristic.</summary>
		internal void Notify(BluetoothGattCharacteristic origin, byte[] value)
		{
			BluetoothGattCharacteristic target;
			lock (_sync)
			{
				if (_closed || _state != ProfileState.Connected) return;
				target = _notifying.FirstOrDefault(c => c.Origin == origin);
			}
			if (target == null) return;
			var copy = (byte[])value.Clone();
			_queue.Post(TimeSpan.Zero, () => {
				target.SetValue(copy);
				Deliver(cb => cb.OnCharacteristicChanged(this, target));
			});
		}

		SimulatedPeripheral Connected()
		{
			lock (_sync) return _closed || _state != ProfileState.Connected ? null : _peripheral;
		}

		bool Owns(BluetoothGattCharacteristic characteristic)
		{
			if (characteristic?.Origin == null) return false;
			lock (_sync) return _services.Any(s => s.Characteristics.Contains(characteristic));
		}

		static (GattStatus, byte[]) Run(Func<(GattStatus, byte[])> handler)
		{
			try { return handler(); }
			catch (Exception ex)
			{
				Console.Error.WriteLine("[bluetooth] simulated peripheral failed: " + ex);
				return (GattStatus.Failure, null);
			}
		}

		void Deliver(Action<BluetoothGattCallback> call)
		{
			lock (_sync) if (_closed) return;
			try { call(_callback); }
			catch (Exception ex) { Console.Error.WriteLine("[bluetooth] gatt callback failed: " + ex); }
		}
	}

	/// <summary>Runs actions one after another, in posting order, on the thread pool.</summary>
	sealed class SerialQueue
	{
		readonly object _sync = new object();
		System.Threading.Tasks.Task _tail = System.Threading.Tasks.Task.CompletedTask;

		public void Post(TimeSpan delay, Action action)
		{
			if (delay > TimeSpan.Zero)
			{
				System.Threading.Tasks.Task.Delay(delay).ContinueWith(_ => Post(TimeSpan.Zero, action), System.Threading.Tasks.TaskScheduler.Default);
				return;
			}
			lock (_sync)
			{
				_tail = _tail.ContinueWith(_ => action(), System.Threading.Tasks.TaskScheduler.Default);
			}
		}
	}
}
