/*
 * Snapshot of where a running protocol stands: the current phase and its type, and the current
 * step's type, start time, elapsed time, planned duration, value and step count.
 */
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class ProtocolStateDataDTO
    {
        public string ProtocolPhaseId { get; set; }
        public ProtocolPhaseType ProtocolPhaseType { get; set; }
        public ProtocolStepType CurrentStepType { get; set; }
        public ulong CurrentStepStartTime { get; set; }
        public ulong CurrentStepElapsedTime { get; set; }
        public ulong CurrentStepDurationTime { get; set; }
        public float CurrentStepValue { get; set; }
        public int CurrentStepCount { get; set; }
    }
}
