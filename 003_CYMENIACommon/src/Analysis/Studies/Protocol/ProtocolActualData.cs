using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Common.Analysis.Studies.Protocol
{
	/// <summary>
	/// Splits a session's protocol data points into steps and merges consecutive steps of the same
	/// phase type into phases.
	/// </summary>
	public class ProtocolActualData : IAnalysisItem
	{
		public string Name
		{
			get { return "ProtocolActualData"; }
		}

		public List<ProtocolActualPhase> Phases { get; }

		public List<ProtocolActualStep> Steps { get; }

		public ProtocolIntensityType IntensityType { get; }

		public MeasurementUnit StepIntensityUnits { get; }

		/// <summary>
		/// An empty point list leaves both Steps and Phases empty; points are assumed to be ordered
		/// by time.
		/// </summary>
		public ProtocolActualData(IEnumerable<IProtocolDataPoint> protocolDataPoints,
					TimeSpan sessionDuration,
					ProtocolIntensityType intensityType,
					MeasurementUnit intensityUnits)
		{
			var points = protocolDataPoints.ToList();

			Phases = new List<ProtocolActualPhase>(points.Count);
			Steps = new List<ProtocolActualStep>();

			IntensityType = intensityType;
			StepIntensityUnits = intensityUnits;

			if (!points.Any())
			{
				return;
			}
			// populate the steps
			for (var i = 0; i < points.Count; i++)
			{
				var step = points[i];
				TimeSpan nextPointTime;
				// Each step lasts until the next point starts; the last one lasts until the
				// session ends, so a session shorter than the last point's time gives it a
				// negative duration.
				if (i < points.Count - 1)
				{
					var nextStep = points[i + 1];
					nextPointTime = nextStep.Time;
				}
				else
				{
					nextPointTime = sessionDuration;
				}
				var duration = nextPointTime - step.Time;
				Steps.Add(new ProtocolActualStep(step, duration));
			}

			if (Steps.Count == 0)
			{
				return;
			}

			// combine the steps to phases
			var currentPhase = Steps[0].PhaseType;
			var currentPhaseDuration = TimeSpan.Zero;
			// The first phase always starts at zero, not at the first step's time.
			var phaseStartTime = TimeSpan.Zero;

			bool lastPhaseAdded = false;

			for (var i = 0; i < Steps.Count; i++)
			{
				var step = Steps[i];

				if (step.PhaseType.Equals(currentPhase))
				{
					currentPhaseDuration += step.Duration;
				}
				else
				{
					Phases.Add(new ProtocolActualPhase(phaseStartTime, currentPhaseDuration, currentPhase));
					currentPhase = step.PhaseType;
					currentPhaseDuration = step.Duration;
					phaseStartTime = step.Time;

					// When the final step opens a new phase it is closed here, because the loop
					// ends before another phase change could add it.
					if (i == Steps.Count - 1)
					{
						// last step; we want to make sure it is added to phases
						lastPhaseAdded = true;
						Phases.Add(new ProtocolActualPhase(phaseStartTime, currentPhaseDuration, currentPhase));
					}
				}
			}

			// Covers the case where the final steps continue the current phase, including a
			// single-phase session, so the last phase is never dropped.
			if (!lastPhaseAdded)
			{
				Phases.Add(new ProtocolActualPhase(phaseStartTime, currentPhaseDuration, currentPhase));
			}
		}

		readonly ProtocolPhaseType[] _testingPhases = {
			ProtocolPhaseType.StepTest,
			ProtocolPhaseType.IntervalTest,
			ProtocolPhaseType.FiveOneFiveTest
		};

		/// <summary>
		/// Finds the total timespan of the phase where the ramping test is run.
		/// Returns start time and end time.
		/// </summary>
		/// <returns></returns>
		public TimeSpanRange FindTestingPhaseStartEnd()
		{
			// With no valid testing steps the range stays zero to zero.
			TimeSpan start = TimeSpan.Zero;
			TimeSpan end = TimeSpan.Zero;

			List<ProtocolActualStep> testingSteps = FindTestingPhaseSteps();

			var startStep = testingSteps.FirstOrDefault();
			var endStep = testingSteps.LastOrDefault();

			if (startStep != null)
			{
				start = startStep.Time;
			}
			if (endStep != null)
			{
				// end of the last step is end of the test
				end = endStep.Time + endStep.Duration;
			}

			// Keeps the range non-inverted if the last step's end would fall before the first
			// step's start.
			if (end < start)
			{
				end = start;
			}
			return new TimeSpanRange(start, end);
		}

		/// <summary>
		/// Return protocol steps during which the participant was ramping
		/// </summary>
		/// <returns>A list of protocol steps that measurement ramping test (e.g. VO2max)</returns>
		public List<ProtocolActualStep> FindTestingPhaseSteps()
		{
			// Steps of a testing phase type whose duration fails IsDurationValid are left out, so
			// they also shift the start and end found above.
			return Steps.Where(x => _testingPhases.Contains(x.PhaseType) && x.IsDurationValid()).ToList();
		}
	}
}
