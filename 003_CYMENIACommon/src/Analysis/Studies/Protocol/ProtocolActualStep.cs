using System;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Analysis.Studies.Protocol
{
	/// <summary>
	/// One protocol step as it was recorded: its data point and how long it actually lasted.
	/// </summary>
	public class ProtocolActualStep
	{
		public ProtocolActualStep(IProtocolDataPoint point, TimeSpan duration)
		{
			Point = point;
			Duration = duration;
		}

		public IProtocolDataPoint Point { get; }

		public TimeSpan Time => Point.Time;

		public TimeSpan Duration { get; }

		public TimeSpan EndTime => Time + Duration;

		public ProtocolPhaseType PhaseType => Point.PhaseType;

		public float Value => Point.Value;

		public string PhaseId => Point.PhaseId;

		public int StepNumber => Point.StepNumber;

		public ProtocolStepType StepType => Point.StepType;

		public TimeSpan ExpectedDuration => Point.ExpectedDuration;

		public float InclineValue => Point.InclineValue;

		/// <summary>
		/// A step lasts until the next one starts; the last one until the session ends, which can
		/// give it no or a negative duration.
		/// </summary>
		public bool IsDurationValid() => Duration > TimeSpan.Zero;
	}

	/// <summary>
	/// Consecutive steps of the same phase type.
	/// </summary>
	public class ProtocolActualPhase
	{
		public ProtocolActualPhase(TimeSpan startTime, TimeSpan duration, ProtocolPhaseType phaseType)
		{
			StartTime = startTime;
			Duration = duration;
			PhaseType = phaseType;
		}

		public TimeSpan StartTime { get; }

		public TimeSpan Duration { get; }

		public ProtocolPhaseType PhaseType { get; }
	}
}
