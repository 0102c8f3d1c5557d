// Stand-in for Mono.Android: simulated speed/cadence sensors: a bike speed & cadence sensor (Cycling Speed and Cadence 0x1816: measurement 0x2A5B) and a running footpod (Running Speed and Cadence 0x1814: measurement 0x2A53).
using System;

namespace Android.Bluetooth.Simulated
{
	/// <summary>
	/// Counts wheel revolutions (2.105 m wheel) from the athlete's speed and crank revolutions from
	/// the cadence, and notifies the cumulative counts with the time of each last event in 1/1024 s
	/// once a second, so speed and cadence follow from the differences as the app computes them.
	/// </summary>
	public sealed class SimulatedSpeedCadenceSensor : SimulatedSensor
	{
		const double WheelCircumference = 2.105;
		readonly BluetoothGattCharacteristic _measurement;
		double _wheelRevs = 5000, _crankRevs = 700, _seconds = 1;
		int _lastWheelEvent = 1, _lastCrankEvent = 1;

		public SimulatedSpeedCadenceSensor(string address, string name = "SpeedCad 1136") : base(address, name, TimeSpan.FromSeconds(1))
		{
			var service = AddService(Uuid16(0x1816));
			_measurement = AddCharacteristic(service, Uuid16(0x2A5B), GattProperty.Notify);
			AddCharacteristic(service, Uuid16(0x2A5C), GattProperty.Read, new Le().U16(0x03).ToArray()); // wheel and crank data supported
			AddCharacteristic(service, Uuid16(0x2A5D), GattProperty.Read, new byte[] { 12 }); // rear wheel
			AddBattery(64);
			AddDeviceInformation("Spinwell", "SC-1", "SC" + address.Replace(":", "").Substring(6), "1.2.0");
		}

		protected override double BatteryMinutesPerPercent => 60;

		/// <summary>Adds revolutions at a rate (per second); returns the new event time when a whole one passed.</summary>
		int Count(ref double revs, double rate, double seconds, int lastEvent)
		{
			var before = Math.Floor(revs);
			revs += rate * seconds;
			if (Math.Floor(revs) == before || rate <= 0) return lastEvent;
			var t = _seconds - (revs - Math.Floor(revs)) / rate;
			// Event time 0 reads as "no event" to the app.
			return Math.Max(1, (int)(t * 1024) & 0xFFFF);
		}

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			_seconds += seconds;
			_lastWheelEvent = Count(ref _wheelRevs, now.SpeedKmh / 3.6 / WheelCircumference, seconds, _lastWheelEvent);
			_lastCrankEvent = Count(ref _crankRevs, now.Cadence / 60, seconds, _lastCrankEvent);
			if (!IsSubscribed(_measurement)) return;
			Notify(_measurement, new Le().U8(0x03).U32((uint)_wheelRevs).U16(_lastWheelEvent).U16((int)_crankRevs & 0xFFFF).U16(_lastCrankEvent).ToArray());
		}
	}

	/// <summary>
	/// A footpod: notifies running speed (1/256 m/s), cadence (steps/min), stride length and total
	/// distance once a second, from the athlete's effort.
	/// </summary>
	public sealed class SimulatedRunningSensor : SimulatedSensor
	{
		readonly BluetoothGattCharacteristic _measurement;
		double _distance;

		public SimulatedRunningSensor(string address, string name = "Stride Pod 7781") : base(address, name, TimeSpan.FromSeconds(1))
		{
			var service = AddService(Uuid16(0x1814));
			_measurement = AddCharacteristic(service, Uuid16(0x2A53), GattProperty.Notify);
			AddCharacteristic(service, Uuid16(0x2A54), GattProperty.Read, new Le().U16(0x07).ToArray());
			AddBattery(81);
			AddDeviceInformation("Stridelab", "SP-3", "SP" + address.Replace(":", "").Substring(6), "1.0.4");
		}

		protected override double BatteryMinutesPerPercent => 60;

		protected override void Tick(double seconds)
		{
			var now = Athlete.Now;
			var speed = Math.Max(0, now.RunSpeedKmh / 3.6 * (1 + 0.02 * Gaussian()));
			var cadence = Math.Max(0, now.RunCadence + Gaussian());
			_distance += speed * seconds;
			if (!IsSubscribed(_measurement)) return;
			var stride = cadence > 0 ? speed * 60 / cadence * 100 : 0; // cm
			var flags = 0x01 | 0x02 | (speed > 2.2 ? 0x04 : 0);
			Notify(_measurement, new Le().U8(flags).U16(Le.Clamp16(speed * 256)).U8((int)Math.Round(Math.Min(255, cadence)))
				.U16(Le.Clamp16(stride)).U32((uint)(_distance * 10)).ToArray());
		}
	}
}
