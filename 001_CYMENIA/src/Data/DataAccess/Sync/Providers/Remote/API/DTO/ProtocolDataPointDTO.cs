/*
 * One protocol data point: the phase and step it belongs to, its time and value, and the step's
 * expected duration, with times held as unsigned integers.
 */
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public class ProtocolDataPointDTO
    {
        public string PhaseId { get; set; }
        public ProtocolPhaseType PhaseType { get; set; }
        public ulong Time { get; set; }
        public float Value { get; set; }
        public int StepNumber { get; set; }
        public ProtocolStepType StepType { get; set; }
        public ulong ExpectedDuration { get; set; }
    }
}
