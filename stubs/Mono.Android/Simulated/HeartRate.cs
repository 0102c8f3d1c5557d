// Stand-in for Mono.Android: a simulated heart-rate chest strap (Heart Rate service 0x180D: measurement 0x2A37 with RR intervals, body sensor location; battery; device information).
using System;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// Notifies the athlete's heart rate once a second (8-bit value, sensor contact detected) with the
	/// RR interval of the last beat in 1/1024 s, jittered as real beats are.
	/// </summary>
	public sealed class SimulatedHeartRateMonitor : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _measurement;
		double _beatPhase;

		public SimulatedHeartRateMonitor(string address, string name = "HRM Strap 4217") : base(address, name, TimeSpan.FromSeconds(1))
		{
			var service = AddService(Uuid16(0x180D));
			_measurement = AddCharacteristic(service, Uuid16(0x2A37), GattProperty.Notify);
			AddCharacteristic(service, Uuid16(0x2A38), GattProperty.Read, new byte[] { 1 }); // chest
			AddBattery(92);
			AddDeviceInformation("Polarity Sensors", "HRM-S 3", "HR" + address.Replace(":", "").Substring(6), "2.4.1");
		}

		protected override double BatteryMinutesPerPercent => 30;

		protected override void Tick(double seconds)
		{
			var hr = Math.Clamp(Athlete.Now.HeartRate, 30, 230);
			_beatPhase += seconds * hr / 60;
			if (!IsSubscribed(_measurement)) return;
			var packet = new Le().U8(0x16).U8((int)Math.Round(hr));
			// One RR interval for each beat that fell in this second.
			for (; _beatPhase >= 1; _beatPhase--)
				packet.U16(Le.Clamp16(60.0 / hr * 1024 * (1 + 0.03 * Gaussian())));
			Notify(_measurement, packet.ToArray());
		}
	}
}
