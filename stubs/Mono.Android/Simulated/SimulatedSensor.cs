// Stand-in for Mono.Android: common ground of the simulated Bluetooth peripherals (a tick clock, device information and battery services, little-endian packets).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Java.Util;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// A simulated peripheral that lives in time: Tick runs every TickInterval while it is registered,
	/// with the seconds since the last tick. Hooks and ticks of one device run under Sync, one at a time.
	/// </summary>
	public abstract class SimulatedSensor : SimulatedPeripheral
	{
		protected readonly object Sync = new object();
		protected readonly Random Random;
		readonly Timer _timer;
		DateTime _lastTick = DateTime.UtcNow;
		BluetoothGattCharacteristic _battery;
		double _batteryLevel;
		int _batteryReported;

		protected SimulatedSensor(string address, string name, TimeSpan tickInterval) : base(address, name)
		{
			Random = new Random(address.GetHashCode() ^ Environment.TickCount);
			_timer = new Timer(_ => RunTick(), null, tickInterval, tickInterval);
		}

		/// <summary>Registered in Simulation (in range and switched on).</summary>
		protected bool IsRegistered => Simulation.Find(Address) == this;

		protected abstract void Tick(double seconds);

		void RunTick()
		{
			if (!Monitor.TryEnter(Sync)) return;
			try
			{
				var now = DateTime.UtcNow;
				var dt = Math.Min(5, (now - _lastTick).TotalSeconds);
				_lastTick = now;
				if (!IsRegistered) return;
				Tick(dt);
				if (_battery != null) DrainBattery(dt);
			}
			catch (Exception ex) { Console.Error.WriteLine($"[bluetooth] simulated {Name} failed: {ex}"); }
			finally { Monitor.Exit(Sync); }
		}

		protected internal override GattStatus OnRead(BluetoothGattCharacteristic characteristic, out byte[] value)
		{
			lock (Sync) return base.OnRead(characteristic, out value);
		}

		/// <summary>Device information (0x180A): the strings the app reads to know the device.</summary>
		protected BluetoothGattService AddDeviceInformation(string manufacturer, string model, string serial, string firmware, string hardware = "1.0")
		{
			var dis = AddService(Uuid16(0x180A));
			var systemId = new byte[8];
			var mac = Address.Split(':');
			for (var i = 0; i < 6; i++) systemId[i < 3 ? i : i + 2] = Convert.ToByte(mac[5 - i], 16);
			AddCharacteristic(dis, Uuid16(0x2A23), GattProperty.Read, systemId);
			ModelNumber = AddCharacteristic(dis, Uuid16(0x2A24), GattProperty.Read, Encoding.UTF8.GetBytes(model));
			AddCharacteristic(dis, Uuid16(0x2A25), GattProperty.Read, Encoding.UTF8.GetBytes(serial));
			FirmwareRevision = AddCharacteristic(dis, Uuid16(0x2A26), GattProperty.Read, Encoding.UTF8.GetBytes(firmware));
			AddCharacteristic(dis, Uuid16(0x2A27), GattProperty.Read, Encoding.UTF8.GetBytes(hardware));
			AddCharacteristic(dis, Uuid16(0x2A28), GattProperty.Read, Encoding.UTF8.GetBytes(firmware)); // software revision
			AddCharacteristic(dis, Uuid16(0x2A29), GattProperty.Read, Encoding.UTF8.GetBytes(manufacturer));
			return dis;
		}

		protected BluetoothGattCharacteristic ModelNumber { get; private set; }
		protected BluetoothGattCharacteristic FirmwareRevision { get; private set; }

		/// <summary>Battery (0x180F): the level falls about 1 % every BatteryMinutesPerPercent while connected.</summary>
		protected void AddBattery(int level)
		{
			var service = AddService(Uuid16(0x180F));
			_batteryLevel = _batteryReported = level;
			_battery = AddCharacteristic(service, Uuid16(0x2A19), GattProperty.Read | GattProperty.Notify, new[] { (byte)level });
		}

		protected virtual double BatteryMinutesPerPercent => 6;

		public int BatteryLevel => _batteryReported;

		void DrainBattery(double seconds)
		{
			if (ConnectionCount == 0) return;
			_batteryLevel = Math.Max(5, _batteryLevel - seconds / 60 / BatteryMinutesPerPercent);
			var level = (int)Math.Ceiling(_batteryLevel);
			if (level == _batteryReported) return;
			_batteryReported = level;
			Notify(_battery, new[] { (byte)level });
		}

		protected static UUID Uuid(string value) => UUID.FromString(value);

		/// <summary>Normal noise (Box-Muller), sd 1.</summary>
		protected double Gaussian()
		{
			var u1 = 1 - Random.NextDouble();
			var u2 = Random.NextDouble();
			return Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);
		}

		public static string Setting(string name, string fallback)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
		}
	}

	/// <summary>Builds a packet field by field, little-endian as Bluetooth sends it.</summary>
	public sealed class Le
	{
		readonly List<byte> _bytes = new List<byte>();

		public Le U8(int v) { _bytes.Add((byte)v); return this; }
		public Le U16(int v) { _bytes.Add((byte)v); _bytes.Add((byte)(v >> 8)); return this; }
		public Le S16(int v) => U16((short)Math.Clamp(v, short.MinValue, short.MaxValue));
		public Le U32(uint v) { for (var i = 0; i < 4; i++) _bytes.Add((byte)(v >> (8 * i))); return this; }
		public Le F32(float v) { _bytes.AddRange(BitConverter.GetBytes(v)); return this; }
		public Le Raw(params byte[] v) { _bytes.AddRange(v); return this; }
		public Le Pad(int length) { while (_bytes.Count < length) _bytes.Add(0); return this; }
		public int Length => _bytes.Count;
		public byte[] ToArray() => _bytes.ToArray();

		/// <summary>Unsigned 16-bit value, rounded and clamped.</summary>
		public static int Clamp16(double v) => (int)Math.Clamp(Math.Round(v), 0, ushort.MaxValue);
	}
}
