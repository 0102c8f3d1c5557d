using System;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;

namespace CYMENIA.Data.Protocols
{
    /// <summary>
    /// A recorded protocol sample: the common DefaultProtocolDataPoint, built in the argument
    /// order the session data and its stores use.
    /// </summary>
    public class ProtocolDataPoint : DefaultProtocolDataPoint
    {
        public ProtocolDataPoint(string phaseId, ProtocolPhaseType phaseType, TimeSpan time, float value, int stepNumber,
            ProtocolStepType stepType, TimeSpan expectedDuration, float inclineValue = 0)
            : base(phaseId, phaseType, stepType, expectedDuration, stepNumber, time, value, inclineValue)
        {
        }

        public ProtocolDataPoint(IProtocolDataPoint value)
            : this(value.PhaseId, value.PhaseType, value.Time, value.Value, value.StepNumber, value.StepType, value.ExpectedDuration, value.InclineValue)
        {
        }
    }
}
