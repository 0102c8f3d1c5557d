// Stand-in for Mono.Android: the analyzer's DFU bootloader (secure DFU service 0xFE59: control point 8EC90001-..., packet 8EC90002-...), as the simulated analyzer appears after ENTER_DFU_MODE.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// Takes a firmware image the way the app's DFU handler sends it. Control point requests: select
	/// object (answers max object size 4096, offset and CRC-32), packet receipt notification count,
	/// create object, calculate checksum, execute; every answer is 0x60, request, status(, data). Data
	/// packets written to the packet characteristic are appended to the current object; every N
	/// packets (the receipt count) the control point notifies the offset and CRC so far. When the image
	/// is complete (the init packet's app size reached, or no new object follows an executed one for
	/// three seconds) it reboots into the new firmware: the version in the init packet (fw_version
	/// read as major*10000 + minor*100 + patch), or CYMENIA_SIM_ANALYZER_UPDATE_VERSION, or the old
	/// version with the patch number raised. SimulatedAnalyzer.RefuseDfuPacket makes it drop one data
	/// packet so the update fails. Without activity for two minutes it gives up and boots the old firmware.
	/// </summary>
	public sealed class SimulatedAnalyzerBootloader : SimulatedSensor
	{
		const int MaxObjectSize = 4096;
		const byte Success = 0x01, NotSupported = 0x02, InvalidParam = 0x03, InsufficientResources = 0x04, NotPermitted = 0x08;

		readonly SimulatedAnalyzer _analyzer;
		readonly BluetoothGattCharacteristic _control, _packet;
		readonly List<byte> _init = new List<byte>();
		readonly Crc32 _initCrc = new Crc32(), _imageCrc = new Crc32();
		int _type = 1, _objectSize, _objectReceived, _receiptEvery, _packetsSinceReceipt, _packetsWritten, _imageSize, _appSize;
		uint _fwVersion;
		double _idle, _quietAfterExecute = -1;
		bool _done;

		public SimulatedAnalyzerBootloader(string address, SimulatedAnalyzer analyzer)
			: base(address, "PeldeTix VO2 DFU", TimeSpan.FromMilliseconds(250))
		{
			_analyzer = analyzer;
			var service = AddService(Uuid16(0xFE59));
			_control = AddCharacteristic(service, Uuid("8ec90001-f315-4f60-9fb8-838830daea50"), GattProperty.Write | GattProperty.Notify);
			_packet = AddCharacteristic(service, Uuid("8ec90002-f315-4f60-9fb8-838830daea50"), GattProperty.WriteNoResponse);
			AddDeviceInformation("PeldeTix", analyzer.FirmwareVersion, analyzer.Serial, "bootloader 1.0", "3.0");
		}

		protected internal override GattStatus OnWrite(BluetoothGattCharacteristic characteristic, byte[] value, bool withoutResponse)
		{
			lock (Sync)
			{
				_idle = 0;
				if (characteristic == _packet) Packet(value);
				else if (characteristic == _control && value.Length > 0) Notify(_control, Control(value));
				else return base.OnWrite(characteristic, value, withoutResponse);
				return GattStatus.Success;
			}
		}

		int Offset => _type == 1 ? _init.Count : _imageSize;
		uint Crc => _type == 1 ? _initCrc.Value : _imageCrc.Value;

		byte[] Control(byte[] v)
		{
			var op = v[0];
			var answer = new Le().U8(0x60).U8(op);
			switch (op)
			{
				case 0x06: // select object
					if (v.Length < 2 || (v[1] != 1 && v[1] != 2)) return answer.U8(InvalidParam).ToArray();
					_type = v[1];
					return answer.U8(Success).U32(MaxObjectSize).U32((uint)Offset).U32(Crc).ToArray();
				case 0x02: // packet receipt notifications every N packets
					if (v.Length < 3) return answer.U8(InvalidParam).ToArray();
					_receiptEvery = v[1] | v[2] << 8;
					_packetsSinceReceipt = 0;
					return answer.U8(Success).ToArray();
				case 0x01: // create object of a size
					if (v.Length < 6 || (v[1] != 1 && v[1] != 2)) return answer.U8(InvalidParam).ToArray();
					var size = v[2] | v[3] << 8 | v[4] << 16 | v[5] << 24;
					if (size <= 0 || size > MaxObjectSize) return answer.U8(InsufficientResources).ToArray();
					_type = v[1];
					_objectSize = size;
					_objectReceived = 0;
					_quietAfterExecute = -1;
					if (_type == 1)
					{
						_init.Clear();
						_initCrc.Reset();
						_imageCrc.Reset();
						_imageSize = 0;
					}
					return answer.U8(Success).ToArray();
				case 0x03: // checksum of everything received of this object type
					return answer.U8(Success).U32((uint)Offset).U32(Crc).ToArray();
				case 0x04: // execute the current object
					if (_objectReceived != _objectSize) return answer.U8(NotPermitted).ToArray();
					if (_type == 1)
					{
						ReadInitPacket(_init.ToArray());
						return answer.U8(Success).ToArray();
					}
					if (_appSize > 0 && _imageSize >= _appSize) Complete();
					else _quietAfterExecute = 0;
					return answer.U8(Success).ToArray();
				default:
					return answer.U8(NotSupported).ToArray();
			}
		}

		void Packet(byte[] value)
		{
			_packetsWritten++;
			var refused = SimulatedAnalyzer.RefuseDfuPacket > 0 && _type == 2 && _packetsWritten == SimulatedAnalyzer.RefuseDfuPacket;
			if (refused) Console.Error.WriteLine($"[bluetooth] simulated DFU refused packet {_packetsWritten}");
			else if (_objectReceived + value.Length <= _objectSize)
			{
				_objectReceived += value.Length;
				if (_type == 1) { _init.AddRange(value); _initCrc.Update(value); }
				else { _imageSize += value.Length; _imageCrc.Update(value); }
			}
			if (_receiptEvery > 0 && ++_packetsSinceReceipt >= _receiptEvery)
			{
				_packetsSinceReceipt = 0;
				Notify(_control, new Le().U8(0x60).U8(0x03).U8(Success).U32((uint)Offset).U32(Crc).ToArray());
			}
		}

		/// <summary>Reads fw_version and app_size from the init command (protobuf: Packet.command or Packet.signed_command.command, then init).</summary>
		void ReadInitPacket(byte[] init)
		{
			foreach (var path in new[] { new[] { 1, 2 }, new[] { 2, 1, 2 } })
			{
				var message = Field(init, path);
				if (message == null) continue;
				_fwVersion = (uint)(Varint(message, 1) ?? 0);
				_appSize = (int)(Varint(message, 7) ?? 0);
				return;
			}
		}

		/// <summary>Follows length-delimited fields by number; null when a step is missing.</summary>
		static byte[] Field(byte[] message, int[] path)
		{
			foreach (var number in path)
			{
				byte[] next = null;
				Walk(message, (n, wire, value, bytes) => { if (n == number && wire == 2) next ??= bytes; });
				if (next == null) return null;
				message = next;
			}
			return message;
		}

		static ulong? Varint(byte[] message, int number)
		{
			ulong? found = null;
			Walk(message, (n, wire, value, bytes) => { if (n == number && wire == 0) found ??= value; });
			return found;
		}

		static void Walk(byte[] b, Action<int, int, ulong, byte[]> field)
		{
			var i = 0;
			bool Read(out ulong v)
			{
				v = 0;
				for (var shift = 0; i < b.Length && shift < 64; shift += 7)
				{
					var x = b[i++];
					v |= (ulong)(x & 0x7F) << shift;
					if ((x & 0x80) == 0) return true;
				}
				return false;
			}
			while (i < b.Length)
			{
				if (!Read(out var key)) return;
				var wire = (int)(key & 7);
				switch (wire)
				{
					case 0: if (!Read(out var v)) return; field((int)(key >> 3), 0, v, null); break;
					case 1: i += 8; break;
					case 5: i += 4; break;
					case 2:
						if (!Read(out var len) || i + (long)len > b.Length) return;
						field((int)(key >> 3), 2, 0, b.AsSpan(i, (int)len).ToArray());
						i += (int)len;
						break;
					default: return;
				}
			}
		}

		string NewVersion()
		{
			var configured = Setting("CYMENIA_SIM_ANALYZER_UPDATE_VERSION", null);
			if (configured != null) return configured;
			if (_fwVersion > 0) return $"{_fwVersion / 10000}.{_fwVersion / 100 % 100}.{_fwVersion % 100}";
			var parts = _analyzer.FirmwareVersion.Split('.');
			return parts.Length == 3 && int.TryParse(parts[2], out var patch) ? $"{parts[0]}.{parts[1]}.{patch + 1}" : _analyzer.FirmwareVersion;
		}

		void Complete() => Reboot(NewVersion());

		void Reboot(string version)
		{
			if (_done) return;
			_done = true;
			Console.Error.WriteLine(version == null ? "[bluetooth] simulated DFU gave up; analyzer boots its old firmware"
				: $"[bluetooth] simulated DFU complete ({_imageSize} bytes); analyzer reboots with firmware {version}");
			Task.Run(async () =>
			{
				await Task.Delay(500);
				Simulation.Unregister(Address);
				_analyzer.LeaveBootloader(version);
			});
		}

		protected override void Tick(double seconds)
		{
			if (_done) return;
			_idle += seconds;
			if (_quietAfterExecute >= 0 && (_quietAfterExecute += seconds) > 3) Complete();
			else if (_idle > 120) Reboot(null);
		}

		/// <summary>CRC-32 (IEEE, reflected 0xEDB88320), running over everything added.</summary>
		sealed class Crc32
		{
			static readonly uint[] s_table = Table();
			uint _crc = 0xFFFFFFFF;

			public void Reset() => _crc = 0xFFFFFFFF;
			public uint Value => _crc ^ 0xFFFFFFFF;

			public void Update(byte[] data)
			{
				foreach (var b in data) _crc = s_table[(_crc ^ b) & 0xFF] ^ (_crc >> 8);
			}

			static uint[] Table()
			{
				var t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					var c = n;
					for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				return t;
			}
		}
	}
}
