// Stand-in for Mono.Android: the simulated breath-gas analyzer ("PeldeTix", service 00001523-1212-EFDE-1523-785FEABCD123) in every protocol version the app decodes, with its commands, calibrations, diagnostics chunks, DFU entry, battery and device information.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// The analyzer. Its firmware version (the device-information model number) decides the protocol:
	/// before 1.3 one 10-byte data packet per breath and 2-byte command frames; 1.3 separate
	/// ventilatory, gas-exchange and environment packets with 2-byte frames (calibrated flag 0x04 in
	/// the state); 1.4 the same with 3-byte commands and 6-byte replies; 1.5 and 1.6 4-byte frames,
	/// calibrated flag 0x10, syringe (flow) and gas calibration results, and from 1.6 diagnostics
	/// chunks; 2.0 16-byte packets with CO2 (VO2/VCO2 in sixths of mL/min), automatic ambient
	/// calibration at power-on, gas-tank calibration and reporting mode.
	/// Breaths come every 60/rf seconds from the athlete model (breath state inhale/exhale on the
	/// reply characteristic; the packets of a breath at its end). Every command gets the reply the
	/// app's parsers read (a SET is confirmed by the matching GET reply). ENTER_DFU_MODE reboots it
	/// into a DFU bootloader (SimulatedAnalyzerBootloader); after a completed transfer it comes back
	/// with the new firmware version.
	/// </summary>
	public sealed class SimulatedAnalyzer : SimulatedSensor
	{
		enum Protocol { Legacy, V1_3, V1_4, V1_5, V2_0 }

		const int Idle = 0, Calibrating = 1, Recording = 2, CalibrateFlow = 3, CalibrateTank = 4;
		const double AmbientCalibrationSeconds = 12, SyringeStrokeSeconds = 2.5;

		static readonly string s_base = "-1212-efde-1523-785feabcd123";
		static string PeldeTix(int n) => $"0000{n:x4}{s_base}";

		// Characteristics of the current firmware.
		BluetoothGattCharacteristic _in, _out, _legacyData, _ventilatory, _gasExchange, _environment, _gasCalibration, _flowCalibration, _memfault;

		Protocol _protocol;
		int _legacyLevel;
		bool _memfaultSupported;
		string _version;

		// Device state.
		int _state, _stateBeforeCalibration;
		bool _gasCalibrated, _inBootloader, _poweredOff;
		int _venturi = 1, _mask = 1, _idleTimeoutMode, _autoRecalibration, _reportingMode = 1;
		int _syringeBreaths = 10, _syringeVolume = 3000, _syringeDone, _syringeFlags;
		readonly List<double> _syringeStrokes = new List<double>();
		double _calibrationElapsed, _calibrationProgressSent = -1;
		byte[] _lastGasCalibration;
		uint _utcUpper, _utcLower;

		// Tank calibration (2.0).
		int _tankO2Upper = 16, _tankO2Lower, _tankCo2Upper = 4, _tankCo2Lower, _tankState;
		double _tankBar = 100; // sent raw on the 0..400 scale of a 16-bit word
		double _tankElapsed;
		int TankRaw => (int)(_tankBar * ushort.MaxValue / 400);

		// Breathing.
		double _breathPhase, _breathPeriod = 4, _sinceLastBreath, _uptime;
		int _breathState = 1, _breathCount;
		double _sensorTemp = 24.5, _humidity = 45, _pressure = 1013.2 + new Random().NextDouble() * 8 - 4;

		// Diagnostics chunks.
		readonly Queue<byte[]> _chunks = new Queue<byte[]>();
		bool _chunksRequested, _chunkInFlight;
		int _chunksAcknowledged, _chunkSequence;
		double _chunkSentAt, _nextHeartbeat = 300;

		public SimulatedAnalyzer(string address, string version, string name = null)
			: base(address, name ?? "PeldeTix VO2 " + address.Replace(":", "").Substring(8), TimeSpan.FromMilliseconds(100))
		{
			Serial = "VM" + address.Replace(":", "").Substring(6);
			Breathing = Setting("CYMENIA_SIM_ANALYZER_BREATHING", "1") != "0";
			IdleTimeout = TimeSpan.FromMinutes(double.TryParse(Setting("CYMENIA_SIM_ANALYZER_IDLE_MINUTES", "15"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var m) ? m : 15);
			Start(version);
		}

		public string Serial { get; }
		public string FirmwareVersion { get { lock (Sync) return _version; } }

		/// <summary>Someone is breathing through the mask. Without breaths the idle timeout (when the app enabled it) switches the analyzer off.</summary>
		public bool Breathing { get; set; }
		public TimeSpan IdleTimeout { get; set; }

		/// <summary>The Nth DFU packet write, init packet included (1-based, 0 = none), is refused, to show the update's failure path.</summary>
		public static int RefuseDfuPacket { get; set; } = int.TryParse(Setting("CYMENIA_SIM_DFU_REFUSE_PACKET", "0"), out var n) ? n : 0;

		public override bool Connectable => !_inBootloader && !_poweredOff;
		public override bool IsAdvertising => Connectable && ConnectionCount == 0;

		static Protocol ProtocolOf(string version, out int legacyLevel, out bool memfault)
		{
			legacyLevel = 0;
			memfault = false;
			var parts = (version ?? "").Split('.');
			if (parts.Length != 3 || !int.TryParse(parts[0], out var major) || !int.TryParse(parts[1], out var minor)) return Protocol.Legacy;
			if (major >= 2) { memfault = true; return Protocol.V2_0; }
			if (major == 0) { legacyLevel = minor == 18 ? 1 : 0; return Protocol.Legacy; }
			legacyLevel = 1;
			memfault = minor >= 6;
			return minor <= 2 ? Protocol.Legacy : minor == 3 ? Protocol.V1_3 : minor == 4 ? Protocol.V1_4 : Protocol.V1_5;
		}

		/// <summary>Power-on with a firmware: the GATT table of that version, fresh device state.</summary>
		void Start(string version)
		{
			_version = version;
			_protocol = ProtocolOf(version, out _legacyLevel, out _memfaultSupported);
			Services.Clear();
			var service = AddService(Uuid(PeldeTix(0x1523)));
			_in = AddCharacteristic(service, Uuid(PeldeTix(0x1525)), GattProperty.Write | GattProperty.WriteNoResponse);
			_out = AddCharacteristic(service, Uuid(PeldeTix(0x1526)), GattProperty.Notify);
			_legacyData = _ventilatory = _gasExchange = _environment = _gasCalibration = _flowCalibration = _memfault = null;
			if (_protocol == Protocol.Legacy) _legacyData = AddCharacteristic(service, Uuid(PeldeTix(0x1524)), GattProperty.Notify);
			else
			{
				_ventilatory = AddCharacteristic(service, Uuid(PeldeTix(0x1527)), GattProperty.Notify);
				_gasExchange = AddCharacteristic(service, Uuid(PeldeTix(0x1528)), GattProperty.Notify);
				_environment = AddCharacteristic(service, Uuid(PeldeTix(0x1529)), GattProperty.Notify);
			}
			if (_protocol >= Protocol.V1_5)
			{
				_gasCalibration = AddCharacteristic(service, Uuid(PeldeTix(0x152A)), GattProperty.Notify);
				_flowCalibration = AddCharacteristic(service, Uuid(PeldeTix(0x152B)), GattProperty.Notify);
			}
			if (_memfaultSupported) _memfault = AddCharacteristic(service, Uuid(PeldeTix(0x152C)), GattProperty.Notify);
			AddBattery(BatteryLevel == 0 ? 86 : BatteryLevel);
			AddDeviceInformation("PeldeTix", version, Serial, version, "3.0");

			_gasCalibrated = false;
			_lastGasCalibration = null;
			_uptime = 0;
			_chunks.Clear();
			_chunkInFlight = _chunksRequested = false;
			_chunksAcknowledged = 0;
			if (_protocol == Protocol.V2_0) BeginAmbientCalibration(Idle); // 2.0 calibrates against room air by itself
			else BeginAmbientCalibration(Recording);                       // older firmware calibrates on the first breaths, then records
			if (_memfaultSupported)
			{
				QueueChunk(1); // reboot record
				QueueChunk(2); // metrics since the last upload
			}
		}

		protected override double BatteryMinutesPerPercent => 4;

		#region Replies

		void Reply(int command, int value)
		{
			byte[] frame;
			switch (_protocol)
			{
				case Protocol.Legacy:
				case Protocol.V1_3: frame = new[] { (byte)command, (byte)Math.Min(255, value) }; break;
				case Protocol.V1_4: frame = new byte[] { (byte)command, (byte)value, (byte)(value >> 8), 0, 0, 0 }; break;
				default: frame = new Le().U16(command).U16(value).ToArray(); break;
			}
			Notify(_out, frame);
		}

		int StateValue()
		{
			switch (_protocol)
			{
				case Protocol.V2_0: return _state;
				case Protocol.V1_5: return _state | (_gasCalibrated ? 0x10 : 0);
				default: return _state | (_gasCalibrated ? 0x04 : 0);
			}
		}

		void ReplyState(int command = 2) => Reply(command, StateValue());

		void SetBreathState(int state)
		{
			if (state == _breathState) return;
			_breathState = state;
			Reply(15, state);
		}

		#endregion

		#region Commands

		protected internal override GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value, bool withoutResponse)
		{
			if (characteristic != _in) return base.OnWrite(characteristic, value, withoutResponse);
			int command, argument;
			switch (value.Length)
			{
				case 2: command = value[0]; argument = value[1]; break;
				case 3: command = value[0]; argument = value[1] | value[2] << 8; break;
				case 4: command = value[0] | value[1] << 8; argument = value[2] | value[3] << 8; break;
				default: return GattStatus.InvalidAttributeLength;
			}
			lock (Sync) Command(command, argument);
			return GattStatus.Success;
		}

		void Command(int command, int value)
		{
			switch (command)
			{
				case 1: Received("state", value); SetState(value & 0xFF & ~(_protocol == Protocol.V1_5 ? 0x10 : _protocol == Protocol.V2_0 ? 0 : 0x04)); break;
				case 2: ReplyState(); break;
				case 3: Reply(3, (int)Math.Max(0, _calibrationProgressSent)); break;
				case 4: _venturi = Math.Clamp(value, 0, 4); Athlete.Resting = _venturi == 4; Received("venturi size", value); Reply(5, _venturi); break; // 4: the resting user piece
				case 5: Reply(5, _venturi); break;
				case 6: _mask = Math.Clamp(value, 0, 5); Received("mask size", value); Reply(7, _mask); break;
				case 7: Reply(7, _mask); break;
				case 9: Reply(9, 0); break;
				case 10: _autoRecalibration = value; Received("auto recalibration mode", value); Reply(11, _autoRecalibration); break;
				case 11: Reply(11, _autoRecalibration); break;
				case 12: _idleTimeoutMode = value == 0 ? 0 : 1; Received("idle timeout mode", value); Reply(13, _idleTimeoutMode); break;
				case 13: Reply(13, _idleTimeoutMode); break;
				case 16: EnterBootloader(); break;
				case 8: Received("volume correction mode", value); break; // before 1.3 only; later firmware ignores it
				case 17: Received("flow sensor zero", value); break; // zeroes the flow sensor offset: nothing the app sees
				case 18:
					if (_gasCalibration != null) { if (_lastGasCalibration != null) Notify(_gasCalibration, _lastGasCalibration); }
					else ReplyState();
					break;
				case 19: if (value >= 2 && value <= 25) _syringeBreaths = value; Reply(20, _syringeBreaths); break;
				case 20: Reply(20, _syringeBreaths); break;
				case 21: if (value > 0 && value <= 25000) _syringeVolume = value; Reply(22, _syringeVolume); break;
				case 22: Reply(22, _syringeVolume); break;
				case 23: Reply(23, _syringeDone | _syringeBreaths << 8); break;
				case 24: Reply(24, _syringeFlags); break;
				case 25: _reportingMode = value == 0 ? 0 : 1; Reply(26, _reportingMode); break;
				case 26: Reply(26, _reportingMode); break;
				case 27: _utcUpper = (uint)value; break;
				case 28: _utcLower = (uint)value; break;
				case 29: _chunksRequested = true; break;
				case 30:
					if (value != _chunksAcknowledged && _chunkInFlight && _chunks.Count > 0) _chunks.Dequeue();
					_chunksAcknowledged = value;
					_chunkInFlight = false;
					break;
				case 31: Reply(31, _chunksAcknowledged); break;
				case 32: _tankO2Lower = value; break;
				case 33: _tankO2Upper = value; break;
				case 34: _tankCo2Lower = value; break;
				case 35: _tankCo2Upper = value; break;
				case 36: Reply(36, TankRaw); break;
				case 37: Reply(36, TankRaw); Reply(37, _tankState); break;
			}
		}

		/// <summary>What the analyzer shows its user when a setting or state command arrives (the host prints it).</summary>
		void Received(string what, int value) => Android.App.HostEnvironment.Print($"[{Name}] {what} set to {value}");

		void SetState(int state)
		{
			switch (state)
			{
				case Calibrating:
					BeginAmbientCalibration(IsCalibrating(_state) ? _stateBeforeCalibration : _state);
					break;
				case CalibrateFlow when _flowCalibration != null:
					_stateBeforeCalibration = IsCalibrating(_state) ? _stateBeforeCalibration : _state;
					_state = CalibrateFlow;
					_syringeDone = 0;
					_syringeStrokes.Clear();
					_calibrationElapsed = 0;
					break;
				case CalibrateTank when _protocol == Protocol.V2_0:
					_stateBeforeCalibration = IsCalibrating(_state) ? _stateBeforeCalibration : _state;
					_state = CalibrateTank;
					_tankElapsed = 0;
					_tankState = 4; // awaiting gas
					Reply(37, _tankState);
					break;
				case Idle:
				case Recording:
					_state = state;
					break;
			}
			ReplyState(1);
		}

		static bool IsCalibrating(int state) => state == Calibrating || state == CalibrateFlow || state == CalibrateTank;

		void BeginAmbientCalibration(int returnTo)
		{
			_stateBeforeCalibration = returnTo;
			_state = Calibrating;
			_calibrationElapsed = 0;
			_calibrationProgressSent = -1;
		}

		#endregion

		#region Time

		protected override void Tick(double seconds)
		{
			if (_inBootloader || _poweredOff) return;
			_uptime += seconds;
			var connected = ConnectionCount > 0;
			var before = _state;
			switch (_state)
			{
				case Calibrating: AmbientCalibration(seconds, connected); break;
				case CalibrateFlow: SyringeCalibration(seconds); break;
				case CalibrateTank: TankCalibration(seconds); break;
			}
			if (before == _state && !IsCalibrating(_state)) Breathe(seconds);
			UpdateSensors(seconds);
			Diagnostics(connected);

			if (Breathing) _sinceLastBreath = 0;
			else _sinceLastBreath += seconds;
			if (_idleTimeoutMode == 0 && _sinceLastBreath > IdleTimeout.TotalSeconds)
			{
				// Idle timeout: nobody breathed for too long, the analyzer switches itself off.
				_poweredOff = true;
				Task.Run(DropConnections);
			}
		}

		void AmbientCalibration(double seconds, bool connected)
		{
			_calibrationElapsed += seconds;
			var progress = Math.Min(100, Math.Floor(_calibrationElapsed / AmbientCalibrationSeconds * 100));
			if (connected && progress >= _calibrationProgressSent + 5)
			{
				_calibrationProgressSent = progress;
				Reply(3, (int)progress);
			}
			if (_calibrationElapsed < AmbientCalibrationSeconds) return;
			_gasCalibrated = true;
			var now = Athlete.Now;
			if (_protocol == Protocol.V2_0)
				_lastGasCalibration = GasCalibration2(1, 20.93 + 0.02 * Gaussian(), 0.04, true);
			else if (_protocol == Protocol.V1_5) // a healthy O2 sensor: its ADC reading well above 1600
				_lastGasCalibration = new Le().U16(Le.Clamp16(2000 + 60 * Gaussian())).U16(Le.Clamp16(14100 + 200 * Gaussian()))
					.U16(Le.Clamp16(_pressure * 10)).U16(Le.Clamp16(_sensorTemp * 100)).U16(Le.Clamp16((_sensorTemp + 1.5) * 100)).U16(Le.Clamp16(_humidity * 100)).ToArray();
			if (_lastGasCalibration != null && _gasCalibration != null) Notify(_gasCalibration, _lastGasCalibration);
			_state = _stateBeforeCalibration;
			ReplyState();
		}

		/// <summary>2.0 gas calibration record: 4 reserved bytes, CO2 and O2 (hundredths), valid, O2 coefficient (/500000), type in the top 2 bits over the pressure (tenths), temperature and humidity (hundredths).</summary>
		byte[] GasCalibration2(uint type, double o2, double co2, bool valid) =>
			new Le().U32(0).U16(Le.Clamp16(co2 * 100)).U16(Le.Clamp16(o2 * 100)).U16(valid ? 1 : 0).U16(Le.Clamp16(0.1 * 500000 * (1 + 0.02 * Gaussian())))
				.U32(type << 30 | (uint)Math.Round(_pressure * 10)).U16(Le.Clamp16(_sensorTemp * 100)).U16(Le.Clamp16(_humidity * 100)).ToArray();

		void SyringeCalibration(double seconds)
		{
			// The user pumps the syringe: a stroke in, a stroke out, each within about 1% of the syringe's volume.
			_calibrationElapsed += seconds;
			var phase = _calibrationElapsed % SyringeStrokeSeconds / SyringeStrokeSeconds;
			SetBreathState(phase < 0.5 ? 0 : 2);
			if (_calibrationElapsed < SyringeStrokeSeconds) return;
			_calibrationElapsed -= SyringeStrokeSeconds;
			_syringeStrokes.Add(_syringeVolume / 1000.0 * (1 + 0.007 * Gaussian()));
			_syringeDone++;
			Reply(23, _syringeDone | _syringeBreaths << 8);
			if (_syringeDone < _syringeBreaths) return;

			var mean = _syringeStrokes.Average();
			var sd = Math.Sqrt(_syringeStrokes.Sum(v => (v - mean) * (v - mean)) / _syringeStrokes.Count);
			var record = new Le().U16(_syringeVolume).U16(Le.Clamp16(mean * 1000)).U16(Le.Clamp16(sd * 1000))
				.U16(Le.Clamp16(_syringeStrokes.Max() * 1000)).U16(Le.Clamp16(_syringeStrokes.Min() * 1000));
			if (_protocol == Protocol.V2_0) record.U16(_syringeBreaths).U16(_venturi).Pad(16);
			else record.U8(_syringeBreaths).U8(_venturi);
			Notify(_flowCalibration, record.ToArray());
			if (sd / mean < 0.05) _syringeFlags |= _venturi == 4 ? 1 : _venturi == 2 ? 4 : 2; // resting 1, medium (and small) 2, large 4
			Reply(24, _syringeFlags);
			_state = _stateBeforeCalibration;
			ReplyState();
		}

		void TankCalibration(double seconds)
		{
			_tankElapsed += seconds;
			int next;
			if (_tankElapsed < 3) next = 4;                                   // awaiting gas
			else if (_tankBar < 10) next = 2;                                 // under pressure
			else if (_tankElapsed < 13) next = 1;                             // flowing, within range
			else next = 5;                                                    // flow finished
			if (next == 1) _tankBar = Math.Max(0, _tankBar - seconds * 0.2); // the regulator lets gas out
			if (next != _tankState || (next == 1 && (int)(_tankElapsed * 10) % 20 == 0))
			{
				_tankState = next;
				Reply(36, TankRaw);
				Reply(37, _tankState);
			}
			if (next == 2 && _tankElapsed > 8 || next == 5)
			{
				var o2 = _tankO2Upper + _tankO2Lower / 100.0;
				var co2 = _tankCo2Upper + _tankCo2Lower / 100.0;
				var valid = next == 5 && o2 > 5 && o2 < 25 && co2 >= 0 && co2 < 10;
				Notify(_gasCalibration, GasCalibration2(3, o2, co2, valid));
				_state = _stateBeforeCalibration;
				ReplyState();
			}
		}

		void Breathe(double seconds)
		{
			if (!Breathing) { SetBreathState(1); return; }
			_breathPhase += seconds / _breathPeriod;
			SetBreathState(_breathPhase < 0.42 ? 0 : 2);
			if (_breathPhase < 1) return;
			// End of exhalation: this breath's values, then the next breath's length.
			_breathPhase = 0;
			var now = Athlete.Now;
			var rf = Math.Clamp(60 / _breathPeriod, 5, 90);
			var ve = now.Ventilation * (1 + 0.05 * Gaussian());
			var tv = Math.Clamp(ve / rf, 0.2, 6);
			ve = rf * tv;
			var vo2 = Math.Max(150, now.Vo2 * (1 + 0.04 * Gaussian()));
			var vco2 = Math.Max(120, now.Vco2 * (1 + 0.04 * Gaussian()));
			// Expired fractions from what the lungs took up and gave off in this breath's air.
			var feo2 = Math.Clamp(20.93 - 100 * vo2 / 1000 / ve, 12, 20.9);
			var feco2 = Math.Clamp(0.04 + 100 * vco2 / 1000 / ve, 0.05, 9);
			_breathCount++;
			_breathPeriod = 60 / Math.Clamp(now.BreathRate * (1 + 0.06 * Gaussian()), 6, 60);
			if (ConnectionCount == 0 || _state == CalibrateFlow) return;

			switch (_protocol)
			{
				case Protocol.Legacy:
					var packet = new Le().U16(Le.Clamp16(rf * 100));
					if (_legacyLevel == 0) packet.U16(Le.Clamp16(tv * 100));
					else packet.U8((int)Math.Round(_humidity * 2.54)).U8((int)Math.Round(Math.Min(50, _sensorTemp) * 5.08));
					Notify(_legacyData, packet.U16(Le.Clamp16(ve * 100)).U16(Le.Clamp16(feo2 * 100)).U16(Le.Clamp16(vo2)).ToArray());
					break;
				case Protocol.V2_0:
					Notify(_ventilatory, new Le().U16(Le.Clamp16(rf * 100)).U16(Le.Clamp16(tv * 100)).U16(Le.Clamp16(ve * 100)).Pad(16).ToArray());
					Notify(_gasExchange, new Le().U16(Le.Clamp16(feo2 * 100)).U16(Le.Clamp16(feco2 * 100)).U16(Le.Clamp16(vo2 * 6)).U16(Le.Clamp16(vco2 * 6)).Pad(16).ToArray());
					Notify(_environment, new Le().U16(Le.Clamp16(_pressure * 10)).S16((int)Math.Round(_sensorTemp * 100)).U16(Le.Clamp16(_humidity * 100)).Pad(16).ToArray());
					break;
				default:
					Notify(_ventilatory, new Le().U16(Le.Clamp16(rf * 100)).U16(Le.Clamp16(tv * 100)).U16(Le.Clamp16(ve * 100)).ToArray());
					Notify(_gasExchange, new Le().U16(Le.Clamp16(feo2 * 100)).U16(Le.Clamp16(vo2)).ToArray());
					Notify(_environment, new Le().U16(Le.Clamp16(_pressure * 10)).S16((int)Math.Round(_sensorTemp * 100)).U16(Le.Clamp16(_humidity * 100)).ToArray());
					break;
			}
		}

		/// <summary>Warm, moist breath heats the flow sensor; the weather drifts the pressure.</summary>
		void UpdateSensors(double seconds)
		{
			var breathing = Breathing && !IsCalibrating(_state);
			_sensorTemp += ((breathing ? 30.5 : 24.0) - _sensorTemp) * Math.Min(1, seconds / 240);
			_humidity += ((breathing ? 82 : 45) - _humidity) * Math.Min(1, seconds / 180);
			_pressure = Math.Clamp(_pressure + 0.01 * Gaussian() * Math.Sqrt(seconds), 940, 1060);
		}

		#endregion

		#region Diagnostics chunks

		/// <summary>A diagnostics chunk: magic, kind (1 reboot, 2 metrics), sequence, uptime, battery, breaths and the firmware version.</summary>
		void QueueChunk(int kind)
		{
			_chunkSequence++;
			_chunks.Enqueue(new Le().Raw(0x4D, 0x46).U8(kind).U16(_chunkSequence).U32((uint)_uptime).U8(BatteryLevel)
				.U32((uint)_breathCount).U16(Le.Clamp16(_sensorTemp * 100)).Raw(Encoding.ASCII.GetBytes(_version)).ToArray());
		}

		void Diagnostics(bool connected)
		{
			if (!_memfaultSupported) return;
			if (_uptime >= _nextHeartbeat)
			{
				_nextHeartbeat += 300;
				QueueChunk(2);
			}
			if (!connected || !_chunksRequested || _chunks.Count == 0 || !IsSubscribed(_memfault)) return;
			// One chunk at a time; the app acknowledges each with the packet count it stored. Unacknowledged ones go again after 30 s.
			if (_chunkInFlight && _uptime - _chunkSentAt < 30) return;
			_chunkInFlight = true;
			_chunkSentAt = _uptime;
			Notify(_memfault, _chunks.Peek());
		}

		protected override void OnDisconnected()
		{
			lock (Sync)
			{
				if (ConnectionCount > 0) return;
				_chunksRequested = false;
				_chunkInFlight = false;
			}
		}

		#endregion

		#region Firmware update

		void EnterBootloader()
		{
			if (_inBootloader) return;
			_inBootloader = true;
			var bootloader = new SimulatedAnalyzerBootloader(BootloaderAddress(Address), this);
			// Let the command's write complete, then reset into the bootloader.
			Task.Run(async () =>
			{
				await Task.Delay(300);
				DropConnections();
				await Task.Delay(700);
				Simulation.Register(bootloader);
			});
		}

		static string BootloaderAddress(string address)
		{
			var last = Convert.ToInt32(address.Substring(15), 16);
			return address.Substring(0, 15) + ((last + 1) & 0xFF).ToString("X2");
		}

		/// <summary>The bootloader finished (new firmware) or gave up (null): boot the application again.</summary>
		internal void LeaveBootloader(string newVersion)
		{
			Task.Run(async () =>
			{
				await Task.Delay(2000);
				lock (Sync)
				{
					if (newVersion != null) Start(newVersion);
					_inBootloader = false;
				}
			});
		}

		#endregion
	}
}
