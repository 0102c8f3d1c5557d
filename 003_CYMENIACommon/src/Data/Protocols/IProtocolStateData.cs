/*
 * A snapshot of where a running protocol stands: the current phase id and type, step type and
 * count, the step's start, elapsed and duration times, and its value and incline value.
 */
using System;

namespace CYMENIA.Common.Data.Protocols {
    public interface IProtocolStateData {
        string CurrentPhaseId { get; }
        ProtocolPhaseType CurrentPhaseType { get; }
        ProtocolStepType CurrentStepType { get; }
        TimeSpan CurrentStepStartTime { get; }
        TimeSpan CurrentStepElapsedTime { get; }
        TimeSpan CurrentStepDurationTime { get; }
        float CurrentStepValue { get; }
        int CurrentStepCount { get; }
        float CurrentStepInclineValue { get; }
    }
}
