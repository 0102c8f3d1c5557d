// Stand-in for Mono.Android: the set of simulated Bluetooth peripherals the host puts in range at start (chosen by CYMENIA_SIM_DEVICES).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.Simulated;

namespace Android.Bluetooth
{
	public static partial class Simulation
	{
		/// <summary>
		/// Registers the simulated devices named in CYMENIA_SIM_DEVICES (comma list; default
		/// "analyzer,heartrate,power,speedcadence,fitnessmachine"; "all" for every kind, "none" for
		/// none): analyzer, heartrate, power, speedcadence, running, fitnessmachine, fec, thermometer,
		/// pulseoximeter, corebody, moxy, sportamon, sportamon-fyer. The analyzer's firmware is
		/// CYMENIA_SIM_ANALYZER_VERSION (default 2.0.7). Returns what it registered.
		/// </summary>
		public static IReadOnlyList<SimulatedPeripheral> RegisterDefaultDevices()
		{
			var kinds = SimulatedSensor.Setting("CYMENIA_SIM_DEVICES", "analyzer,heartrate,power,speedcadence,fitnessmachine")
				.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.Select(k => k.ToLowerInvariant().Replace("_", "").Replace(" ", "")).ToList();
			if (kinds.Contains("all")) kinds = s_kinds.Select(k => k.Names[0]).ToList();
			var registered = new List<SimulatedPeripheral>();
			foreach (var name in kinds.Distinct())
			{
				if (name == "none") continue;
				var kind = s_kinds.FirstOrDefault(k => k.Names.Contains(name));
				if (kind.Create == null)
				{
					Console.Error.WriteLine($"[bluetooth] CYMENIA_SIM_DEVICES: unknown device kind '{name}'");
					continue;
				}
				var peripheral = kind.Create(kind.Address);
				Register(peripheral);
				registered.Add(peripheral);
			}
			return registered;
		}

		static readonly (string[] Names, string Address, Func<string, SimulatedPeripheral> Create)[] s_kinds =
		{
			(new[] { "analyzer", "vo2", "peldetix" }, "C2:4E:00:00:5C:30", a => new SimulatedAnalyzer(a, SimulatedSensor.Setting("CYMENIA_SIM_ANALYZER_VERSION", "2.0.7"))),
			(new[] { "heartrate", "hr", "hrm" }, "C2:4E:00:00:01:0D", a => new SimulatedHeartRateMonitor(a)),
			(new[] { "power", "cyclingpower" }, "C2:4E:00:00:01:18", a => new SimulatedPowerMeter(a)),
			(new[] { "speedcadence", "csc" }, "C2:4E:00:00:01:16", a => new SimulatedSpeedCadenceSensor(a)),
			(new[] { "running", "rsc", "runningspeedcadence", "footpod" }, "C2:4E:00:00:01:14", a => new SimulatedRunningSensor(a)),
			(new[] { "fitnessmachine", "ftms", "trainer" }, "C2:4E:00:00:01:26", a => new SimulatedFitnessMachine(a)),
			(new[] { "fec", "fe-c" }, "C2:4E:00:00:0F:EC", a => new SimulatedFeCTrainer(a)),
			(new[] { "thermometer", "healththermometer" }, "C2:4E:00:00:01:09", a => new SimulatedThermometer(a)),
			(new[] { "pulseoximeter", "spo2", "oximeter" }, "C2:4E:00:00:01:22", a => new SimulatedPulseOximeter(a)),
			(new[] { "corebody", "core" }, "C2:4E:00:00:21:00", a => new SimulatedCoreBodySensor(a)),
			(new[] { "moxy" }, "C2:4E:00:00:D8:01", a => new SimulatedMoxy(a)),
			(new[] { "sportamon" }, "C2:4E:00:00:5A:01", a => new SimulatedSportamon(a, fyer: false)),
			(new[] { "sportamon-fyer", "sportamonfyer", "fyer" }, "C2:4E:00:00:5A:02", a => new SimulatedSportamon(a, fyer: true)),
		};
	}
}
