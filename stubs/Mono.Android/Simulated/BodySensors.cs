// Stand-in for Mono.Android: simulated body sensors: a health thermometer (0x1809: temperature 0x2A1C), a pulse oximeter (0x1822: continuous measurement 0x2A5F) and a CORE body-temperature sensor (00002100-5B1E-...: temperature 00002101-...).
using System;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// Indicates the athlete's body temperature every two seconds as an IEEE-11073 FLOAT in °C
	/// (hundredths), drifting up with the effort.
	/// </summary>
	public sealed class SimulatedThermometer : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _measurement;

		public SimulatedThermometer(string address, string name = "ThermoTag 0415") : base(address, name, TimeSpan.FromSeconds(2))
		{
			var service = AddService(Uuid16(0x1809));
			_measurement = AddCharacteristic(service, Uuid16(0x2A1C), GattProperty.Indicate);
			AddCharacteristic(service, Uuid16(0x2A1D), GattProperty.Read, new byte[] { 2 }); // body
			AddBattery(88);
			AddDeviceInformation("Tempwise", "TT-1", "TT" + address.Replace(":", "").Substring(6), "1.1.0");
		}

		protected override void Tick(double seconds)
		{
			if (!IsSubscribed(_measurement)) return;
			var celsius = Athlete.Now.CoreTemp - 0.35 + 0.02 * Gaussian();
			var mantissa = (int)Math.Round(celsius * 100);
			Notify(_measurement, new Le().U8(0x00).U32((uint)(mantissa & 0xFFFFFF) | 0xFE000000u).ToArray());
		}
	}

	/// <summary>
	/// Notifies SpO2 and pulse rate every second as SFLOATs (whole numbers, exponent 0) with the
	/// flags byte first, from the athlete's saturation and heart rate.
	/// </summary>
	public sealed class SimulatedPulseOximeter : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _continuous;

		public SimulatedPulseOximeter(string address, string name = "OxiClip 3302") : base(address, name, TimeSpan.FromSeconds(1))
		{
			var service = AddService(Uuid16(0x1822));
			AddCharacteristic(service, Uuid16(0x2A5E), GattProperty.Indicate);
			_continuous = AddCharacteristic(service, Uuid16(0x2A5F), GattProperty.Notify);
			AddCharacteristic(service, Uuid16(0x2A60), GattProperty.Read, new Le().U16(0).ToArray());
			AddBattery(70);
			AddDeviceInformation("Oxilab", "OC-2", "OC" + address.Replace(":", "").Substring(6), "2.0.3");
		}

		static int SFloat(double value) => (int)Math.Clamp(Math.Round(value), 0, 2047);

		protected override void Tick(double seconds)
		{
			if (!IsSubscribed(_continuous)) return;
			var now = Athlete.Now;
			Notify(_continuous, new Le().U8(0).U16(SFloat(now.SpO2 + 0.3 * Gaussian())).U16(SFloat(now.HeartRate + Gaussian())).ToArray());
		}
	}

	/// <summary>
	/// Notifies core body temperature, skin temperature, data quality, heart rate and the heat
	/// strain index every five seconds (temperatures in hundredths of °C, HSI in tenths).
	/// </summary>
	public sealed class SimulatedCoreBodySensor : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _temperature;

		public SimulatedCoreBodySensor(string address, string name = "CORE 5A21") : base(address, name, TimeSpan.FromSeconds(5))
		{
			var service = AddService(Uuid("00002100-5b1e-4347-b07c-97b514dae121"));
			_temperature = AddCharacteristic(service, Uuid("00002101-5b1e-4347-b07c-97b514dae121"), GattProperty.Notify | GattProperty.Indicate);
			AddBattery(95);
			AddDeviceInformation("greenTEG", "CORE", "CB" + address.Replace(":", "").Substring(6), "0.6.3");
		}

		protected override double BatteryMinutesPerPercent => 90;

		protected override void Tick(double seconds)
		{
			if (!IsSubscribed(_temperature)) return;
			var now = Athlete.Now;
			var core = now.CoreTemp + 0.02 * Gaussian();
			var skin = now.SkinTemp + 0.05 * Gaussian();
			// Heat strain from the core temperature rise and the heart rate (0..10).
			var hsi = Math.Clamp(5 * (core - 37.0) / 2.5 + 5 * (now.HeartRate - 60) / 120, 0, 10);
			const int flags = 0x01 | 0x02 | 0x04 | 0x10 | 0x20;
			Notify(_temperature, new Le().U8(flags).U16(Le.Clamp16(core * 100)).U16(Le.Clamp16(skin * 100))
				.S16((int)Math.Round((core - skin) * 100)).U8(3).U8((int)Math.Round(now.HeartRate)).U8((int)Math.Round(hsi * 10)).ToArray());
		}
	}
}
