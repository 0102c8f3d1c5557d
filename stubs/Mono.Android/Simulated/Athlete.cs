// Stand-in for Mono.Android: the athlete every simulated sensor measures (a ride on a trainer, or a rest with the resting user piece, and the body's answer to it), so their values agree and change over time.
using System;
using System.Threading;

namespace Android.Bluetooth.Simulated
{
	public enum TrainerMode { FreeRide, TargetPower, Resistance, TargetSpeed, Simulation }

	/// <summary>
	/// One athlete riding. Without a trainer command the effort wanders around a base power (a
	/// mean-reverting random walk, with the rider now and then pushing harder); a trainer in ERG mode
	/// pulls the power to its target, resistance and grade change what the same legs give. The body
	/// follows with first-order lags: heart rate, O2 uptake (about 10.8 mL/min per watt), CO2 output
	/// (respiratory exchange ratio rising with intensity), ventilation, breathing rate, core and skin
	/// temperature, muscle oxygen. Updated four times a second on its own timer.
	/// </summary>
	public static class Athlete
	{
		public const double Ftp = 250, Mass = 75, RestingHeartRate = 58, MaxHeartRate = 188;

		static readonly object s_lock = new object();
		static readonly Random s_random = new Random();
		static readonly Timer s_timer;
		static DateTime s_last = DateTime.UtcNow;

		static double s_effort = 150, s_effortBase = 150, s_surgeLeft;
		static double s_power = 0, s_cadence = 0, s_speed = 0, s_distance;
		static double s_heartRate = RestingHeartRate + 10, s_vo2 = 350, s_rer = 0.8, s_eqCo2 = 30;
		static double s_core = 37.0, s_skin = 33.2, s_smo2 = 70, s_thb = 12.2, s_spo2 = 98.2;
		static double s_cadenceBase = 88;
		static TrainerMode s_mode = TrainerMode.FreeRide;
		static double s_targetPower, s_resistance, s_targetSpeed, s_grade;
		static bool s_resting;

		static Athlete()
		{
			s_timer = new Timer(_ => Step(), null, 250, 250);
		}

		/// <summary>What a sensor sees at one moment.</summary>
		public readonly struct Reading
		{
			public double Power { get; init; }        // W
			public double Cadence { get; init; }      // rpm
			public double SpeedKmh { get; init; }
			public double DistanceM { get; init; }
			public double HeartRate { get; init; }    // bpm
			public double Vo2 { get; init; }          // mL/min
			public double Vco2 { get; init; }         // mL/min
			public double Ventilation { get; init; }  // L/min
			public double BreathRate { get; init; }   // /min
			public double CoreTemp { get; init; }     // °C
			public double SkinTemp { get; init; }     // °C
			public double SpO2 { get; init; }         // %
			public double SmO2 { get; init; }         // %
			public double THb { get; init; }          // g/dL
			public double Intensity { get; init; }    // power / FTP
			public double RunSpeedKmh { get; init; }
			public double RunCadence { get; init; }   // steps/min
		}

		public static Reading Now
		{
			get
			{
				lock (s_lock)
				{
					var vco2 = s_rer * s_vo2;
					var ve = vco2 / 1000 * s_eqCo2;
					var intensity = s_power / Ftp;
					var run = Math.Clamp(intensity, 0, 1.3);
					return new Reading
					{
						Power = s_power, Cadence = s_cadence, SpeedKmh = s_speed * 3.6, DistanceM = s_distance,
						HeartRate = s_heartRate, Vo2 = s_vo2, Vco2 = vco2, Ventilation = ve,
						BreathRate = Math.Clamp(10 + 0.27 * ve, 9, 58),
						CoreTemp = s_core, SkinTemp = s_skin, SpO2 = s_spo2, SmO2 = s_smo2, THb = s_thb,
						Intensity = intensity,
						RunSpeedKmh = 7.5 + 8 * run, RunCadence = 150 + 28 * run,
					};
				}
			}
		}

		public static TrainerMode Mode { get { lock (s_lock) return s_mode; } }

		public static void SetTargetPower(double watts) { lock (s_lock) { s_mode = TrainerMode.TargetPower; s_targetPower = Math.Max(0, watts); } }

		/// <summary>Resistance in percent of the trainer's range.</summary>
		public static void SetResistance(double percent) { lock (s_lock) { s_mode = TrainerMode.Resistance; s_resistance = Math.Clamp(percent, 0, 100); } }

		public static void SetTargetSpeed(double kmh) { lock (s_lock) { s_mode = TrainerMode.TargetSpeed; s_targetSpeed = Math.Max(0, kmh) / 3.6; } }

		/// <summary>Road simulation: grade in percent.</summary>
		public static void SetGrade(double percent) { lock (s_lock) { s_mode = TrainerMode.Simulation; s_grade = Math.Clamp(percent, -20, 20); } }

		public static void FreeRide() { lock (s_lock) s_mode = TrainerMode.FreeRide; }

		/// <summary>Sitting still (a resting test): without a trainer command the athlete gives no power.</summary>
		public static bool Resting { get { lock (s_lock) return s_resting; } set { lock (s_lock) s_resting = value; } }

		static double Noise() => s_random.NextDouble() * 2 - 1;

		static double Lag(double value, double target, double tau, double dt) => value + (target - value) * (1 - Math.Exp(-dt / tau));

		/// <summary>Power needed to hold v (m/s) on a grade: rolling resistance, climbing and air drag.</summary>
		static double RoadPower(double v, double grade) =>
			Math.Max(0, (0.004 * Mass * 9.81 + Mass * 9.81 * grade / 100) * v + 0.5 * 1.2 * 0.32 * v * v * v);

		/// <summary>The speed that power holds on the grade (bisection).</summary>
		static double RoadSpeed(double power, double grade)
		{
			double lo = 0, hi = 30;
			for (var i = 0; i < 40; i++)
			{
				var mid = (lo + hi) / 2;
				if (RoadPower(mid, grade) > power) hi = mid; else lo = mid;
			}
			return lo;
		}

		static void Step()
		{
			lock (s_lock)
			{
				var now = DateTime.UtcNow;
				var dt = Math.Clamp((now - s_last).TotalSeconds, 0, 2);
				s_last = now;
				if (dt <= 0) return;

				// The rider's own effort: a slow walk around 150 W, with a surge now and then.
				s_effortBase += (150 - s_effortBase) * dt / 300 + Noise() * 4 * Math.Sqrt(dt);
				if (s_surgeLeft <= 0 && s_random.NextDouble() < dt / 240) s_surgeLeft = 20 + s_random.NextDouble() * 40;
				var surge = s_surgeLeft > 0 ? 90 : 0;
				s_surgeLeft -= dt;
				s_effort = Lag(s_effort, Math.Clamp(s_effortBase + surge, 60, 380), 4, dt);
				s_cadenceBase += (88 - s_cadenceBase) * dt / 60 + Noise() * 1.5 * Math.Sqrt(dt);

				double demand;
				switch (s_mode)
				{
					case TrainerMode.TargetPower: demand = s_targetPower; break;
					case TrainerMode.Resistance: demand = (40 + 3.6 * s_resistance) * Math.Max(0.3, s_cadence / 90); break;
					case TrainerMode.TargetSpeed: demand = RoadPower(s_targetSpeed, 0); break;
					case TrainerMode.Simulation: demand = s_effort * (1 + Math.Clamp(s_grade, -5, 10) * 0.04); break;
					default: demand = s_resting ? 0 : s_effort; break;
				}
				s_power = Math.Max(0, Lag(s_power, demand, 2.5, dt) + Noise() * 0.02 * demand);
				var cadenceTarget = s_power < 5 ? 0 : s_cadenceBase + (s_mode == TrainerMode.Resistance ? -s_resistance * 0.15 : 0);
				s_cadence = Math.Max(0, Lag(s_cadence, cadenceTarget, 2, dt) + Noise() * 0.6);
				var speedTarget = s_mode == TrainerMode.TargetSpeed ? s_targetSpeed : RoadSpeed(s_power, s_mode == TrainerMode.Simulation ? s_grade : 0);
				s_speed = Math.Max(0, Lag(s_speed, speedTarget, 3, dt));
				s_distance += s_speed * dt;

				// The body: each value moves towards what this power asks for.
				var intensity = s_power / Ftp;
				var hrTarget = RestingHeartRate + (MaxHeartRate - RestingHeartRate) * Math.Clamp(0.12 + 0.72 * intensity, 0, 1);
				s_heartRate = Lag(s_heartRate, hrTarget, hrTarget > s_heartRate ? 25 : 45, dt) + Noise() * 0.3;
				s_vo2 = Lag(s_vo2, 330 + 10.8 * s_power, 35, dt);
				s_rer = Lag(s_rer, 0.78 + 0.28 * Math.Clamp(intensity - 0.3, 0, 1.3), 60, dt);
				s_eqCo2 = Lag(s_eqCo2, 29 + 12 * Math.Max(0, intensity - 0.9), 40, dt);
				s_core = Lag(s_core, 37.0 + 1.3 * Math.Clamp(intensity, 0, 1.4), 900, dt);
				s_skin = Lag(s_skin, 33.0 + 1.0 * Math.Clamp(intensity, 0, 1.4), 240, dt);
				s_smo2 = Lag(s_smo2, Math.Clamp(74 - 42 * intensity, 8, 85), 20, dt);
				s_thb = Lag(s_thb, 12.0 + 0.9 * Math.Clamp(intensity, 0, 1.4), 30, dt);
				s_spo2 = Math.Clamp(Lag(s_spo2, 98.4 - 2.5 * Math.Max(0, intensity - 0.8), 20, dt) + Noise() * 0.05, 85, 100);
			}
		}
	}
}
