// Stand-in for Mono.Android: simulated smart trainers: a Fitness Machine (FTMS 0x1826: feature, indoor bike data, ranges, control point with indications, status) and an FE-C trainer (ANT+ FE-C pages over 6E40FEC1-...: pages out on FEC2, commands in on FEC3).
using System;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// An FTMS indoor bike. The control point takes Request Control, Reset, Set Target Speed,
	/// Resistance Level and Power, Start/Resume, Stop/Pause, Indoor Bike Simulation and Wheel
	/// Circumference; each write is answered by an indication (0x80, op code, result) and a changed
	/// target by a Fitness Machine Status notification. The athlete's power follows the target; the
	/// indoor bike data (speed, cadence, distance, resistance, power, elapsed time) is notified every second.
	/// </summary>
	public sealed class SimulatedFitnessMachine : SimulatedSensor
	{
		const int MaxPower = 2000, MaxSpeed = 6000, MaxResistance = 200; // W, 0.01 km/h, 0.1 level
		readonly BluetoothGattCharacteristic _bikeData, _controlPoint, _status;
		bool _hasControl, _running;
		int _resistance;
		double _elapsed;

		public SimulatedFitnessMachine(string address, string name = "SmartBike 6120") : base(address, name, TimeSpan.FromSeconds(1))
		{
			var service = AddService(Uuid16(0x1826));
			// Machine: cadence, total distance, resistance level, elapsed time, power. Targets: speed, resistance, power, simulation, wheel size.
			AddCharacteristic(service, Uuid16(0x2ACC), GattProperty.Read, new Le().U32(0x02 | 0x04 | 0x80 | 0x1000 | 0x4000).U32(0x01 | 0x04 | 0x08 | 0x2000 | 0x4000).ToArray());
			_bikeData = AddCharacteristic(service, Uuid16(0x2AD2), GattProperty.Notify);
			AddCharacteristic(service, Uuid16(0x2AD4), GattProperty.Read, new Le().U16(0).U16(MaxSpeed).U16(10).ToArray());
			AddCharacteristic(service, Uuid16(0x2AD6), GattProperty.Read, new Le().S16(0).S16(MaxResistance).U16(10).ToArray());
			AddCharacteristic(service, Uuid16(0x2AD8), GattProperty.Read, new Le().S16(0).S16(MaxPower).U16(1).ToArray());
			_controlPoint = AddCharacteristic(service, Uuid16(0x2AD9), GattProperty.Write | GattProperty.Indicate);
			_status = AddCharacteristic(service, Uuid16(0x2ADA), GattProperty.Notify);
			AddDeviceInformation("Rollwerk", "SB-20", "SB" + address.Replace(":", "").Substring(6), "4.2.1");
		}

		protected override void OnDisconnected()
		{
			lock (Sync)
			{
				if (ConnectionCount > 0) return;
				// Nobody controls the trainer any more: it lets the rider ride freely.
				_hasControl = false;
				Athlete.FreeRide();
			}
		}

		protected internal override GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value, bool withoutResponse)
		{
			if (characteristic != _controlPoint) return base.OnWrite(characteristic, value, withoutResponse);
			lock (Sync)
			{
				if (value.Length == 0) return GattStatus.InvalidAttributeLength;
				var op = value[0];
				var result = Control(op, value);
				Notify(_controlPoint, new byte[] { 0x80, op, result });
				return GattStatus.Success;
			}
		}

		const byte Succeeded = 1, NotSupported = 2, IncorrectParameter = 3, OperationFailed = 4, ControlNotAllowed = 5;

		byte Control(byte op, byte[] v)
		{
			if (op == 0x00) { _hasControl = true; return Succeeded; }
			if (!_hasControl) return ControlNotAllowed;
			int S16(int at) => v.Length >= at + 2 ? (short)(v[at] | v[at + 1] << 8) : int.MinValue;
			switch (op)
			{
				case 0x01: // reset
					_hasControl = false;
					_running = false;
					Athlete.FreeRide();
					Notify(_status, new byte[] { 0x01 });
					return Succeeded;
				case 0x02: // target speed, 0.01 km/h
					var speed = S16(1) & 0xFFFF;
					if (v.Length < 3 || speed > MaxSpeed) return IncorrectParameter;
					Athlete.SetTargetSpeed(speed / 100.0);
					Notify(_status, new Le().U8(0x05).U16(speed).ToArray());
					return Succeeded;
				case 0x04: // target resistance level, 0.1
					if (v.Length < 2 || v[1] > MaxResistance) return IncorrectParameter;
					_resistance = v[1];
					Athlete.SetResistance(100.0 * v[1] / MaxResistance);
					Notify(_status, new byte[] { 0x07, v[1] });
					return Succeeded;
				case 0x05: // target power, W
					var power = S16(1);
					if (power < 0 || power > MaxPower) return IncorrectParameter;
					Athlete.SetTargetPower(power);
					Notify(_status, new Le().U8(0x08).S16(power).ToArray());
					return Succeeded;
				case 0x07: // start or resume
					_running = true;
					Notify(_status, new byte[] { 0x04 });
					return Succeeded;
				case 0x08: // stop (1) or pause (2)
					if (v.Length < 2 || v[1] < 1 || v[1] > 2) return IncorrectParameter;
					_running = false;
					if (v[1] == 1) { _elapsed = 0; Athlete.FreeRide(); }
					Notify(_status, new byte[] { 0x02, v[1] });
					return Succeeded;
				case 0x11: // indoor bike simulation: wind speed, grade (0.01 %), crr, cw
					if (v.Length < 7) return IncorrectParameter;
					Athlete.SetGrade(S16(3) / 100.0);
					var echo = new byte[v.Length];
					Array.Copy(v, echo, v.Length);
					echo[0] = 0x12;
					Notify(_status, echo);
					return Succeeded;
				case 0x12: // wheel circumference, 0.1 mm
					if (v.Length < 3) return IncorrectParameter;
					Notify(_status, new byte[] { 0x13, v[1], v[2] });
					return Succeeded;
				default:
					return NotSupported;
			}
		}

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			if (_running || now.Cadence > 0) _elapsed += seconds;
			if (!IsSubscribed(_bikeData)) return;
			var distance = (uint)now.DistanceM;
			const int flags = 0x04 | 0x10 | 0x20 | 0x40 | 0x800; // speed present (bit 0 clear), cadence, distance, resistance, power, elapsed time
			Notify(_bikeData, new Le().U16(flags).U16(Le.Clamp16(now.SpeedKmh * 100)).U16(Le.Clamp16(now.Cadence * 2))
				.U16((int)(distance & 0xFFFF)).U8((int)(distance >> 16)).S16(_resistance).S16((int)Math.Round(now.Power))
				.U16(Le.Clamp16(_elapsed)).ToArray());
		}
	}

	/// <summary>
	/// An ANT+ FE-C trainer bridged over Bluetooth. Every half second it sends one ANT broadcast
	/// message (0xA4, length 9, 0x4E, channel, eight page bytes, XOR checksum), alternating page 16
	/// (general data: equipment type 25, trainer; elapsed time, distance, speed in mm/s, FE state)
	/// and page 25 (trainer data: cadence, accumulated and instantaneous power, FE state). Commands
	/// written in (0xA4, length, 0x4F, channel, page, ..., checksum): page 48 basic resistance,
	/// 49 target power (0.25 W), 51 track resistance (grade), 70 request page; 48, 49 and 51 are
	/// answered with page 71 (command status) and applied to the athlete.
	/// </summary>
	public sealed class SimulatedFeCTrainer : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _tx, _rx;
		int _events, _lastCommand = 0xFF, _sequence = 0xFF;
		double _elapsed, _accumulatedPower;
		bool _generalNext;
		byte[] _lastCommandData = { 0xFF, 0xFF, 0xFF, 0xFF };

		public SimulatedFeCTrainer(string address, string name = "FE-C Trainer 8830") : base(address, name, TimeSpan.FromMilliseconds(500))
		{
			var service = AddService(Uuid("6e40fec1-b5a3-f393-e0a9-e50e24dcca9e"));
			_tx = AddCharacteristic(service, Uuid("6e40fec2-b5a3-f393-e0a9-e50e24dcca9e"), GattProperty.Notify);
			_rx = AddCharacteristic(service, Uuid("6e40fec3-b5a3-f393-e0a9-e50e24dcca9e"), GattProperty.Write | GattProperty.WriteNoResponse);
			AddDeviceInformation("Traxion", "TX-FEC", "FE" + address.Replace(":", "").Substring(6), "5.0.2");
		}

		protected override void OnDisconnected()
		{
			lock (Sync) if (ConnectionCount == 0) Athlete.FreeRide();
		}

		static byte[] Message(byte[] page)
		{
			var m = new byte[13];
			m[0] = 0xA4; m[1] = 9; m[2] = 0x4E; m[3] = 5;
			Array.Copy(page, 0, m, 4, 8);
			byte x = 0;
			for (var i = 0; i < 12; i++) x ^= m[i];
			m[12] = x;
			return m;
		}

		protected internal override GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value, bool withoutResponse)
		{
			if (characteristic != _rx) return base.OnWrite(characteristic, value, withoutResponse);
			lock (Sync)
			{
				if (value.Length < 13 || value[0] != 0xA4) return GattStatus.InvalidAttributeLength;
				var page = value[4];
				switch (page)
				{
					case 0x30: // basic resistance, 0.5 %
						Athlete.SetResistance(value[11] * 0.5);
						Acknowledge(page, value);
						break;
					case 0x31: // target power, 0.25 W
						Athlete.SetTargetPower((value[10] | value[11] << 8) * 0.25);
						Acknowledge(page, value);
						break;
					case 0x33: // track resistance: grade in 0.01 % from -200 %
						Athlete.SetGrade((value[9] | value[10] << 8) * 0.01 - 200);
						Acknowledge(page, value);
						break;
					case 0x46: // request a page
						if (value[10] == 0x47) SendCommandStatus();
						break;
				}
				return GattStatus.Success;
			}
		}

		void Acknowledge(byte page, byte[] value)
		{
			_lastCommand = page;
			_sequence = (_sequence + 1) & 0xFF;
			_lastCommandData = new[] { value[8], value[9], value[10], value[11] };
			SendCommandStatus();
		}

		void SendCommandStatus()
		{
			var status = _lastCommand == 0xFF ? 0xFF : 0x00;
			Notify(_tx, Message(new byte[] { 0x47, (byte)_lastCommand, (byte)_sequence, (byte)status,
				_lastCommandData[0], _lastCommandData[1], _lastCommandData[2], _lastCommandData[3] }));
		}

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			_elapsed += seconds;
			var power = (int)Math.Round(Math.Clamp(now.Power, 0, 4094));
			if (now.Cadence > 0) { _events = (_events + 1) & 0xFF; _accumulatedPower += power; }
			if (!IsSubscribed(_tx)) return;
			_generalNext = !_generalNext;
			var state = now.Cadence > 0 ? 3 : 2; // in use / ready
			if (_generalNext)
			{
				var speed = Le.Clamp16(now.SpeedKmh / 3.6 * 1000);
				Notify(_tx, Message(new byte[] { 0x10, 25, (byte)((int)(_elapsed * 4) & 0xFF), (byte)((int)now.DistanceM & 0xFF),
					(byte)speed, (byte)(speed >> 8), 0xFF, (byte)state }));
				return;
			}
			var erg = Athlete.Mode == TrainerMode.TargetPower;
			var limit = erg && now.Cadence < 40 ? 1 : 0; // pedal faster to reach the target
			var acc = (int)_accumulatedPower & 0xFFFF;
			Notify(_tx, Message(new byte[] { 0x19, (byte)_events, (byte)Math.Min(254, (int)Math.Round(now.Cadence)),
				(byte)acc, (byte)(acc >> 8), (byte)power, (byte)((power >> 8) & 0x0F), (byte)(limit | state << 4) }));
		}
	}
}
