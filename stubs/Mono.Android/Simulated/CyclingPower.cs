// Stand-in for Mono.Android: a simulated cycling power meter (Cycling Power service 0x1818: measurement 0x2A63 with crank revolutions, feature, sensor location; battery; device information).
using System;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// Notifies the athlete's instantaneous power twice a second (signed 16-bit watts after the
	/// flags) with cumulative crank revolutions and the time of the last crank event in 1/1024 s.
	/// </summary>
	public sealed class SimulatedPowerMeter : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _measurement;
		double _crankRevs = 1000, _seconds;
		int _lastCrankEvent;

		public SimulatedPowerMeter(string address, string name = "PowerCrank 2208") : base(address, name, TimeSpan.FromMilliseconds(500))
		{
			var service = AddService(Uuid16(0x1818));
			_measurement = AddCharacteristic(service, Uuid16(0x2A63), GattProperty.Notify);
			AddCharacteristic(service, Uuid16(0x2A65), GattProperty.Read, new Le().U32(0x08).ToArray()); // crank revolution data supported
			AddCharacteristic(service, Uuid16(0x2A5D), GattProperty.Read, new byte[] { 6 }); // right crank
			AddBattery(78);
			AddDeviceInformation("Crankworks", "PC-2", "PC" + address.Replace(":", "").Substring(6), "3.1.0");
		}

		protected override double BatteryMinutesPerPercent => 20;

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			_seconds += seconds;
			var before = Math.Floor(_crankRevs);
			_crankRevs += seconds * now.Cadence / 60;
			if (Math.Floor(_crankRevs) > before && now.Cadence > 0)
				_lastCrankEvent = (int)((_seconds - (_crankRevs - Math.Floor(_crankRevs)) * 60 / now.Cadence) * 1024);
			if (!IsSubscribed(_measurement)) return;
			Notify(_measurement, new Le().U16(0x20).S16((int)Math.Round(now.Power)).U16((int)_crankRevs).U16(_lastCrankEvent).ToArray());
		}
	}
}
