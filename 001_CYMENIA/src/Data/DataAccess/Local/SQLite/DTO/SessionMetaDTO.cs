/*
 * Stores a session's metadata row on top of the EntityDTO fields: owner ids, name, start and end
 * times with time zone, notes, state, the athlete's height and weight with units, VO2 equipment
 * settings, details of the recording system, and JSON blobs kept as strings for devices, protocol
 * plan, thresholds and maximal values. The copy constructor and Equals both cover every property
 * declared here, so a new property has to be added to both. CreateCachedInstance wraps a copy in
 * CacheSessionMetaDTO with VTS, PrimaryVTS and ModifiedFields reset.
 */
using System;
using CYMENIA.Common.Util;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class SessionMetaDTO : EntityDTO, IEquatable<SessionMetaDTO>
    {
        public string OrganizationId { get; set; }

        public string AthleteId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null until set, so a session without a start or end time stores no value.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; } = null;

        public DateTimeOffset? EndTime { get; set; } = null;

        public string TimeZoneName { get; set; }

        /// <summary>
        /// Compared on its own in Equals, because the StartTime and EndTime comparison looks only
        /// at the instant, not the offset.
        /// </summary>
        public TimeSpan TimeZoneOffset { get; set; } = TimeSpan.Zero;

        public string Notes { get; set; }

        public string State { get; set; }

        /// <summary>
        /// Height and weight default to zero, while their unit strings have no default and start
        /// null.
        /// </summary>
        public int AthleteHeight { get; set; } = 0;

        public string AthleteHeightUnit { get; set; }

        public float AthleteWeight { get; set; } = 0.0f;

        public string AthleteWeightUnit { get; set; }

        public string VO2VenturiSize { get; set; }

        public string VO2VolumeCorrectionMode { get; set; }

        public string VO2MaskSize { get; set; }

        public string SystemAppVersion { get; set; }

        public string SystemName { get; set; }

        public string SystemModel { get; set; }

        public string SystemPlatform { get; set; }

        public string SystemPlatformVersion { get; set; }

        public string DevicesBlob { get; set; }

        public string PlanType { get; set; }

        public string ProtocolPlanBlob { get; set; } = null;

        public string ActivityType { get; set; }

        public bool SummaryExcluded { get; set; }

        /// <summary>
        /// JSON of a ThresholdDataBlobDTO; null when the session has no stored thresholds.
        /// </summary>
        public string ThresholdsBlob { get; set; } = null;

        /// <summary>
        /// JSON of a MaximalDataBlobDTO; null when the maximal metrics are computed, not stored.
        /// </summary>
        public string MaximalBlob { get; set; } = null;

        public SessionMetaDTO() : base()
        {
        }

        public SessionMetaDTO(SessionMetaDTO value) : base(value)
        {
            OrganizationId = value.OrganizationId;
            AthleteId = value.AthleteId;
            Name = value.Name;
            StartTime = value.StartTime;
            EndTime = value.EndTime;
            TimeZoneName = value.TimeZoneName;
            TimeZoneOffset = value.TimeZoneOffset;
            Notes = value.Notes;
            State = value.State;
            AthleteHeight = value.AthleteHeight;
            AthleteHeightUnit = value.AthleteHeightUnit;
            AthleteWeight = value.AthleteWeight;
            AthleteWeightUnit = value.AthleteWeightUnit;
            VO2VenturiSize = value.VO2VenturiSize;
            VO2VolumeCorrectionMode = value.VO2VolumeCorrectionMode;
            VO2MaskSize = value.VO2MaskSize;
            SystemAppVersion = value.SystemAppVersion;
            SystemName = value.SystemName;
            SystemModel = value.SystemModel;
            SystemPlatform = value.SystemPlatform;
            SystemPlatformVersion = value.SystemPlatformVersion;
            DevicesBlob = value.DevicesBlob;
            PlanType = value.PlanType;
            ProtocolPlanBlob = value.ProtocolPlanBlob;
            ActivityType = value.ActivityType;
            SummaryExcluded = value.SummaryExcluded;
            ThresholdsBlob = value.ThresholdsBlob;
            MaximalBlob = value.MaximalBlob;
        }

        public bool Equals(SessionMetaDTO other)
        {
            // base.Equals rejects null and any other runtime type, including a CacheSessionMetaDTO
            // compared against a plain SessionMetaDTO.
            if (!base.Equals(other)) return false;

            return
                string.Equals(OrganizationId, other.OrganizationId) &&
                string.Equals(AthleteId, other.AthleteId) &&
                string.Equals(Name, other.Name) &&
                Equals(StartTime, other.StartTime) &&
                Equals(EndTime, other.EndTime) &&
                string.Equals(TimeZoneName, other.TimeZoneName) &&
                TimeSpan.Equals(TimeZoneOffset, other.TimeZoneOffset) &&
                string.Equals(Notes, other.Notes) &&
                State == other.State &&
                AthleteHeight == other.AthleteHeight &&
                string.Equals(AthleteHeightUnit, other.AthleteHeightUnit) &&
                MathUtil.FloatEquals(AthleteWeight, other.AthleteWeight) &&
                string.Equals(AthleteWeightUnit, other.AthleteWeightUnit) &&
                string.Equals(VO2VenturiSize, other.VO2VenturiSize) &&
                string.Equals(VO2VolumeCorrectionMode, other.VO2VolumeCorrectionMode) &&
                string.Equals(VO2MaskSize, other.VO2MaskSize) &&
                string.Equals(SystemAppVersion, other.SystemAppVersion) &&
                string.Equals(SystemName, other.SystemName) &&
                string.Equals(SystemModel, other.SystemModel) &&
                string.Equals(SystemPlatform, other.SystemPlatform) &&
                string.Equals(SystemPlatformVersion, other.SystemPlatformVersion) &&
                string.Equals(DevicesBlob, other.DevicesBlob) &&
                PlanType == other.PlanType &&
                string.Equals(ProtocolPlanBlob, other.ProtocolPlanBlob) &&
                string.Equals(ActivityType, other.ActivityType) &&
                SummaryExcluded == other.SummaryExcluded &&
                string.Equals(ThresholdsBlob, other.ThresholdsBlob) &&
                string.Equals(MaximalBlob, other.MaximalBlob);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as SessionMetaDTO);
        }

        public override int GetHashCode()
        {
            // Combines Id through base with OrganizationId, AthleteId and Name, all compared in
            // Equals.
            return HashCode.Combine(base.GetHashCode(), OrganizationId, AthleteId, Name);
        }

        public override object CreateCachedInstance()
        {
            return new CacheSessionMetaDTO(this);
        }
    }

    internal class CacheSessionMetaDTO : SessionMetaDTO
    {
        public CacheSessionMetaDTO() : base()
        {
        }

        /// <summary>
        /// Keeps every copied value except VTS and PrimaryVTS, which become 0, and ModifiedFields,
        /// which becomes empty.
        /// </summary>
        public CacheSessionMetaDTO(SessionMetaDTO value) : base(value)
        {
            VTS = 0;
            PrimaryVTS = 0;
            ModifiedFields = "";
        }
    }
}
