/*
 * A read-only view of one point in a running protocol: its phase and step type, expected duration,
 * step number, time, value and incline value.
 */
using System;

namespace CYMENIA.Common.Data.Protocols {
    public interface IProtocolDataPoint {
        string PhaseId { get; }
        ProtocolPhaseType PhaseType { get; }
        ProtocolStepType StepType { get; }
        TimeSpan ExpectedDuration { get; }
        int StepNumber { get; }
        TimeSpan Time { get; }
        float Value { get; }
        float InclineValue { get; }
    }
}
