/*
 * Recorded data of one session for the remote API: elapsed time in milliseconds, measurement
 * series, protocol state and protocol points, and log entries, keyed by numeric session,
 * organization and athlete ids.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class AthleteSessionDataDTO : EntityDTO
    {
        public long SessionId { get; set; }
        public long OrganizationId { get; set; }
        public long AthleteId { get; set; }
        public ulong ElapsedTimeMilliseconds { get; set; }
        /// <summary>
        /// The three lists start out empty rather than null.
        /// </summary>
        public IEnumerable<MeasurementDataDTO> Data { get; set; } = new List<MeasurementDataDTO>();
        public ProtocolStateDataDTO ProtocolStateData { get; set; }
        public IEnumerable<ProtocolDataPointDTO> ProtocolData { get; set; } = new List<ProtocolDataPointDTO>();
        public IEnumerable<SessionLogItemDTO> LogData { get; set; } = new List<SessionLogItemDTO>();
    }

    internal class AthleteSessionDataCollectionDTO : EntityCollectionDTO<AthleteSessionDataDTO>
    {
    }

    internal class SyncAthleteSessionDataDTO : EntityCollectionDTO<AthleteSessionDataDTO>
    {
        public long VersionTimeStamp { get; set; }
    }
}
