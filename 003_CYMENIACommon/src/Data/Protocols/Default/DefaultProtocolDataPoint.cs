/*
 * Holds one immutable sample of a protocol run: its phase and step, the step's expected duration,
 * the elapsed time, and the value and incline at that time. The copy constructor forwards each
 * property through the main constructor. Equality compares all eight values, with floats compared
 * through MathUtil.FloatEquals. The hash uses only phase type, step type and time.
 */
using System;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public class DefaultProtocolDataPoint : IProtocolDataPoint
    {
        /// <summary>
        /// Parameter order differs from property order: step type comes before expected duration,
        /// step number and time, so positional calls must follow this signature.
        /// </summary>
        public DefaultProtocolDataPoint(string phaseId, ProtocolPhaseType phaseType, ProtocolStepType stepType, TimeSpan expectedDuration,
            int stepNumber, TimeSpan time, float value, float inclineValue)
        {
            PhaseId = phaseId;
            PhaseType = phaseType;
            Time = time;
            Value = value;
            StepNumber = stepNumber;
            StepType = stepType;
            ExpectedDuration = expectedDuration;
            InclineValue = inclineValue;
        }

        /// <summary>
        /// Passes each property to the main constructor in its parameter order. The source must not
        /// be null, since its properties are read directly.
        /// </summary>
        public DefaultProtocolDataPoint(DefaultProtocolDataPoint value)
            : this(value.PhaseId, value.PhaseType, value.StepType, value.ExpectedDuration, value.StepNumber, value.Time, value.Value, value.InclineValue)
        {
        }

        public string PhaseId { get; }

        public ProtocolPhaseType PhaseType { get; }

        public ProtocolStepType StepType { get; }

        public TimeSpan ExpectedDuration { get; }

        public int StepNumber { get; }

        public TimeSpan Time { get; }
        public float Value { get; }
        public float InclineValue { get; }
        /// <summary>
        /// The two floats compare with tolerance through MathUtil.FloatEquals, and every other
        /// field must match exactly.
        /// </summary>
        public bool Equals(DefaultProtocolDataPoint other)
        {
            if (other is null)
            {
                return false;
            }

            return string.Equals(PhaseId, other.PhaseId)
                   && PhaseType == other.PhaseType
                   && StepType == other.StepType
                   && StepNumber == other.StepNumber
                   && TimeSpan.Equals(Time, other.Time)
                   && TimeSpan.Equals(ExpectedDuration, other.ExpectedDuration)
                   && MathUtil.FloatEquals(Value, other.Value)
                   && MathUtil.FloatEquals(InclineValue, other.InclineValue);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An object of another type becomes null through as, and the typed overload then
            // returns false.
            return Equals(obj as DefaultProtocolDataPoint);
        }

        public override int GetHashCode()
        {
            // Hashes only fields that Equals compares exactly, so points treated as equal hash
            // alike even when their float values differ slightly.
            return HashCode.Combine(PhaseType, StepType, Time);
        }
    }
}
