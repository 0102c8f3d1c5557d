// Stand-in for Mono.Android: simulated muscle-oxygen sensors: a Moxy that broadcasts SmO2/THb in its advertisement (service 6404D801-..., and the heart-rate service 0x180D that the connected Moxy's scanner looks for) and a Sportamon NIRS sensor (7B5A0001-...; the "Fyer" model sends 17-byte NIRS packets on 7B5A0004, the others 104-byte packets on 7B5A0002).
using System;
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// Not connectable: the values ride in the advertisement's manufacturer data (company 0xFFFF,
	/// then a 16-bit packet counter, SmO2 in tenths of a percent and THb in hundredths of g/dL, so
	/// the whole field reads as four little-endian words), refreshed every half second.
	/// </summary>
	public sealed class SimulatedMoxy : SimulatedSensor
	{
		public const int CompanyId = 0xFFFF;
		static readonly UUID s_service = UUID.FromString("6404d801-4cb9-11e8-b566-0800200c9a66");
		byte[] _payload = new byte[6];
		int _counter;

		public SimulatedMoxy(string address, string name = "Moxy 0311") : base(address, name, TimeSpan.FromMilliseconds(500)) { }

		public override bool Connectable => false;
		public override bool IsAdvertising => true;
		public override IList<UUID> AdvertisedServiceUuids => new[] { s_service, Uuid16(0x180D) };
		public override IDictionary<int, byte[]> ManufacturerData { get { lock (Sync) return new Dictionary<int, byte[]> { [CompanyId] = (byte[])_payload.Clone() }; } }

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			_counter = (_counter + 1) & 0xFFFF;
			_payload = new Le().U16(_counter).U16(Le.Clamp16(Math.Clamp(now.SmO2 + 0.4 * Gaussian(), 1, 100) * 10))
				.U16(Le.Clamp16(Math.Clamp(now.THb + 0.05 * Gaussian(), 5, 20) * 100)).ToArray();
		}
	}

	/// <summary>
	/// Notifies tissue saturation (TSI) and the oxy/deoxy haemoglobin signals once a second. The
	/// classic model sends a 104-byte frame (0xFFFF header, time, TSI in hundredths, gain and raw
	/// channels, twelve float channels from byte 30, CRC-16/CCITT at byte 102); the Fyer model sends
	/// TSI, two deltas, the muscle state and a time stamp (17 bytes) on its NIRS characteristic.
	/// </summary>
	public sealed class SimulatedSportamon : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _notification, _nirs;
		readonly bool _fyer;
		double _seconds, _oxy, _deoxy;

		public SimulatedSportamon(string address, bool fyer, string name = null)
			: base(address, name ?? (fyer ? "Sportamon Fyer 21" : "Sportamon 0907"), TimeSpan.FromSeconds(1))
		{
			_fyer = fyer;
			var service = AddService(Uuid("7b5a0001-4e53-4d4f-8d5b-53504f52544d"));
			_notification = AddCharacteristic(service, Uuid("7b5a0002-4e53-4d4f-8d5b-53504f52544d"), GattProperty.Notify);
			AddCharacteristic(service, Uuid("7b5a0003-4e53-4d4f-8d5b-53504f52544d"), GattProperty.Write | GattProperty.WriteNoResponse);
			_nirs = AddCharacteristic(service, Uuid("7b5a0004-4e53-4d4f-8d5b-53504f52544d"), GattProperty.Notify);
			AddBattery(83);
			AddDeviceInformation("Sportamon", fyer ? "Fyer" : "NIRS-1", "SM" + address.Replace(":", "").Substring(6), "1.3.2");
		}

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			_seconds += seconds;
			// Oxy- and deoxy-haemoglobin change (µmol/L) against the resting level.
			var desaturation = 70 - now.SmO2;
			_oxy += ((-0.25 * desaturation) - _oxy) * Math.Min(1, seconds / 8) + 0.05 * Gaussian();
			_deoxy += ((0.3 * desaturation) - _deoxy) * Math.Min(1, seconds / 8) + 0.05 * Gaussian();
			var tsi = Math.Clamp(now.SmO2 + 2 + 0.3 * Gaussian(), 1, 99);
			if (_fyer)
			{
				if (!IsSubscribed(_nirs)) return;
				var state = now.Intensity > 1.0 ? 3 : now.Intensity > 0.6 ? 2 : 1;
				Notify(_nirs, new Le().F32((float)tsi).F32((float)_oxy).F32((float)_deoxy).U8(state).U32((uint)(_seconds * 1000)).ToArray());
				return;
			}
			if (!IsSubscribed(_notification)) return;
			var frame = new Le().U16(0xFFFF).U16((int)_seconds & 0xFFFF).U16(Le.Clamp16(tsi * 100)).U16(8);
			// Raw light channels up to byte 30, then an oxy/deoxy float pair per source-detector distance.
			for (var i = 0; i < 11; i++) frame.U16(Le.Clamp16(20000 + 800 * Math.Sin(_seconds * (i + 1) * 0.7) + 50 * Gaussian()));
			for (var i = 0; i < 12; i++) frame.F32((float)((i % 2 == 0 ? _oxy : _deoxy) * (0.9 + 0.1 * (i / 2))));
			var bytes = frame.Pad(104).ToArray();
			var crc = Crc16(bytes, 102);
			bytes[102] = (byte)crc;
			bytes[103] = (byte)(crc >> 8);
			Notify(_notification, bytes);
		}

		/// <summary>CRC-16/CCITT (polynomial 0x1021, start 0xFFFF) over the first count bytes.</summary>
		static int Crc16(byte[] bytes, int count)
		{
			var crc = 0xFFFF;
			for (var i = 0; i < count; i++)
			{
				crc ^= bytes[i] << 8;
				for (var b = 0; b < 8; b++) crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
			}
			return crc;
		}
	}
}
