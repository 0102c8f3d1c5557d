/*
 * Defines the JSON shape of a recorded session with Newtonsoft.Json. SessionMetaDTO carries the
 * descriptive side, such as id, times, user, devices, system details and the protocol plan with
 * its state. SessionDataDTO carries the recorded series: per-measurement points, device errors and
 * protocol points. SessionModelDTO pairs one of each, and SessionRecordDTO reads only a few of the
 * meta keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data.DataAccess.Local.JSON.DTO.Protocols;

namespace CYMENIA.Data.DataAccess.Local.JSON.DTO
{
    /// <summary>
    /// Records a code and a count for a named device, with both a DateTime and a TimeSpan for when
    /// it happened.
    /// </summary>
    public class DeviceErrorDTO
    {
        [JsonProperty("device")]
        public string DeviceName;

        [JsonProperty("timeStamp")]
        public DateTime TimeStamp;

        [JsonProperty("time")]
        public TimeSpan Time;
        
        [JsonProperty("code")]
        public int ErrorCode;

        [JsonProperty("count")]
        public int Count;

    }

    public class DeviceMetaDTO
    {
        [JsonProperty("uniqueIdentifier")]
        public string UniqueIdentifier;

        [JsonProperty("displayName")]
        public string DisplayName;

        [JsonProperty("systemID")]
        public string SystemID;

        [JsonProperty("modelNumber")]
        public string ModelNumber;

        [JsonProperty("serialNumber")]
        public string SerialNumber;

        [JsonProperty("manufacturerName")]
        public string ManufacturerName;

        [JsonProperty("userDescription")]
        public string UserDescription;
    }

    public class MeasurementDataDTO
    {
        /// <summary>
        /// Bound to the key device although it holds the measurement type; files use the key, so it
        /// must stay as written.
        /// </summary>
        [JsonProperty("device")]
        public MeasurementType MeasurementType;

        [JsonProperty("channel")]
        public MeasurementChannel MeasurementChannel;

        [JsonProperty("points")]
        public IList<MeasurementDataPointDTO> DataPoints = new List<MeasurementDataPointDTO>();

        /// <summary>
        /// The key is spelled deviceIdentififers, and files written with that spelling bind only
        /// while it stays unchanged.
        /// </summary>
        [JsonProperty("deviceIdentififers")]
        public IList<string> DeviceIdentifiers = new List<string>();
    }

    public class MeasurementDataPointDTO
    {
        [JsonProperty("time")]
        public TimeSpan Time;

        /// <summary>
        /// One float per point, under the plural key values.
        /// </summary>
        [JsonProperty("values")]
        public float Value;
    }

    public class ProtocolDataPointDTO
    {
        [JsonProperty("phaseId")]
        public string PhaseId;

        [JsonProperty("phaseType")]
        public ProtocolPhaseType PhaseType;

        [JsonProperty("time")]
        public TimeSpan Time;

        [JsonProperty("value")]
        public float Value;

        [JsonProperty("stepNumber")]
        public int StepNumber;

        [JsonProperty("stepType")]
        public ProtocolStepType StepType;

        [JsonProperty("expectedDuration")]
        public TimeSpan ExpectedDuration;
    }

    public class SessionDataDTO
    {
        /// <summary>
        /// Carries the same format literal as SessionMetaDTO and ConfigurationDTO.
        /// </summary>
        [JsonProperty("format")]
        public readonly string FormatVersion = "3.0.0.0";

        [JsonProperty("deviceMeasurements")]
        public IList<MeasurementDataDTO> Measurements = new List<MeasurementDataDTO>();

        [JsonProperty("deviceErrors")]
        public IList<DeviceErrorDTO> DeviceErrors = new List<DeviceErrorDTO>();

        [JsonProperty("protocolData")]
        public IList<ProtocolDataPointDTO> ProtocolData = new List<ProtocolDataPointDTO>();
    }

    /// <summary>
    /// No JsonProperty attributes here, so Newtonsoft.Json uses the field names Meta and Data as
    /// keys.
    /// </summary>
    public class SessionModelDTO
    {
        public SessionMetaDTO Meta;
        public SessionDataDTO Data;
    }

    public class SessionMetaDTO
    {
        [JsonProperty("format")]
        public readonly string FormatVersion = "3.0.0.0";

        [JsonProperty("id")]
        public string Identification;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("notes")]
        public string Notes;

        /// <summary>
        /// Nullable times are null when the key is absent or null, so a session can have a start
        /// without an end.
        /// </summary>
        [JsonProperty("startTime")]
        public DateTime? StartTime;

        [JsonProperty("endTime")]
        public DateTime? EndTime;

        [JsonProperty("elapsedTime")]
        public TimeSpan ElapsedTime;

        /// <summary>
        /// These device settings are nullable, so null means no value was stored, distinct from the
        /// first enum value.
        /// </summary>
        [JsonProperty("peldeTixVenturiSize")]
        public VO2VenturiSize? PeldeTixVenturiSize;

        [JsonProperty("peldeTixVolumeCorrection")]
        public VO2VolumeCorrectionMode? VO2VolumeCorrectionMode;

        [JsonProperty("peldeTixMaskSize")]
        public VO2MaskSize? PeldeTixMaskSize;

        [JsonProperty("userForSession")]
        public UserDTO UserForSession;

        [JsonProperty("devices")]
        public IList<DeviceMetaDTO> Devices = new List<DeviceMetaDTO>();

        [JsonProperty("systemMeta")]
        public SystemMetaDTO SystemMeta;

        [JsonProperty("protocolPlan")]
        public ProtocolPlanDTO ProtocolPlan;

        [JsonProperty("protocolData")]
        public ProtocolStateDataDTO ProtocolData;
    }

    /// <summary>
    /// Uses the same keys as SessionMetaDTO for its five fields, so meta JSON can be read into it,
    /// and every other key is skipped by default.
    /// </summary>
    internal class SessionRecordDTO
    {
        [JsonProperty("id")]
        public string Identification;

        [JsonProperty("name")]
        public string Name;
        
        [JsonProperty("startTime")]
        public DateTime? StartTime;

        [JsonProperty("userForSession")]
        public UserDTO UserForSession;

        [JsonProperty("protocolPlan")]
        public SessionRecordProtocolPlanDTO ProtocolPlan;
    }

    /// <summary>
    /// Only the plan's type is read, which lets a full protocolPlan object bind without its phases.
    /// </summary>
    public class SessionRecordProtocolPlanDTO
    {
        [JsonProperty("type")]
        public ProtocolPlanType Type;
    }

    public class SystemMetaDTO
    {
        [JsonProperty("appVersion")]
        public string AppVersion;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("model")]
        public string Model;

        [JsonProperty("platform")]
        public string Platform;

        [JsonProperty("platformVersion")]
        public string PlatformVersion;
    }

    public class UserDTO
    {
        /// <summary>
        /// The default id is the four-letter string null, not a JSON null, so an unassigned user
        /// still writes a string.
        /// </summary>
        const string UNASSIGNED_ID = "null";

        [JsonProperty("id")]
        public string Identification = UNASSIGNED_ID;

        [JsonProperty("name")]
        public string Name;
        
        [JsonProperty("height")]
        public int Height;

        [JsonProperty("heightUnit")]
        public HeightUnit HeightUnit;
        
        [JsonProperty("weight")]
        public float Weight;

        [JsonProperty("weightUnit")]
        public WeightUnit WeightUnit;
        
        /// <summary>
        /// Initialized to DateTime.Now at construction, so a user read without a birthdate key
        /// carries the moment it was created.
        /// </summary>
        [JsonProperty(PropertyName = "birthdate")]
        public DateTime BirthDate = DateTime.Now;
        
        [JsonProperty("sessionCount")]
        public uint SessionCount;
        
        /// <summary>
        /// Male when the file gives no sex key.
        /// </summary>
        [JsonProperty("sex")]
        public AthleteSex Sex = AthleteSex.Male;
    }
}
