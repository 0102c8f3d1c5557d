/*
 * Session metadata for the remote API: identifiers, start and end times with the time zone, the
 * athlete's weight and height, system details, the protocol plan, VO2 equipment settings and the
 * devices used. The collection wrapper and the sync-collection wrapper follow the pattern of the
 * other entity DTOs.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class AthleteSessionDTO : EntityDTO
    {
        public long SessionId { get; set; }
        public long OrganizationId { get; set; }
        public long AthleteId { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Both times are nullable, unlike TimeZoneOffset.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }
        public DateTimeOffset? EndTime { get; set; }
        public string TimeZoneName { get; set; }
        public TimeSpan TimeZoneOffset { get; set; }
        public SessionState State { get; set; }
        public float AthleteWeight { get; set; }
        public WeightUnit AthleteWeightUnit { get; set; }
        public float AthleteHeight { get; set; }
        public HeightUnit AthleteHeightUnit { get; set; }
        public string SystemAppVersion { get; set; }
        public string SystemName { get; set; }
        public string SystemModel { get; set; }
        public string SystemPlatform { get; set; }
        public string SystemPlatformVersion { get; set; }
        public ProtocolPlanType PlanType { get; set; }
        public ProtocolPlanDTO ProtocolPlan { get; set; }
        /// <summary>
        /// The three VO2 settings are nullable, so a session can leave them unset.
        /// </summary>
        public VO2VenturiSize? VO2VenturiSize { get; set; }
        public VO2VolumeCorrectionMode? VO2VolumeCorrectionMode { get; set; }
        public VO2MaskSize? VO2MaskSize { get; set; }
        /// <summary>
        /// Starts as an empty list, so a DTO built in code has a non-null device list.
        /// </summary>
        public IEnumerable<AthleteSessionDeviceDTO> Devices { get; set; } = new List<AthleteSessionDeviceDTO>();
    }

    internal class AthleteSessionDeviceDTO
    {
        public string Identifier { get; set; }
        public string DisplayName { get; set; }
        public string SystemID { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturerName { get; set; }
        public string UserDescription { get; set; }
    }

    internal class AthleteSessionCollectionDTO : EntityCollectionDTO<AthleteSessionDTO>
    {
    }

    /// <summary>
    /// Adds a batch-level VersionTimeStamp next to each item's own.
    /// </summary>
    internal class SyncAthleteSessionDTO : EntityCollectionDTO<AthleteSessionDTO>
    {
        public long VersionTimeStamp { get; set; }
    }
}
