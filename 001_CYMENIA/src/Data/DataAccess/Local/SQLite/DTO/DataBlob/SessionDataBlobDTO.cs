/*
 * Defines the JSON shape of a session's data blob: a format tag, measurement series, log items, a
 * snapshot of protocol state and protocol data points. Each measurement series carries its type,
 * channel, time/value points and the identifiers of the devices it came from. The JsonProperty
 * names fix the stored keys, so renaming a C# member is harmless but changing a key stops existing
 * blobs from reading back into that member. The protocol point and state classes define value
 * equality.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO.DataBlob
{
    internal static class SessionDataBlobFormats
    {
        /// <summary>
        /// The format tag every new blob object starts with; Newtonsoft keeps it when the JSON has
        /// no format key, because the field initializer runs in the default constructor.
        /// </summary>
        public static readonly string LastestVersion = "1";
    }

    internal class SessionDataBlobDTO
    {
        [JsonProperty(PropertyName = "format")]
        public string Format = SessionDataBlobFormats.LastestVersion;

        /// <summary>
        /// All collections and the state object start non-null, so a fresh blob serializes empty
        /// arrays and an empty state instead of nulls.
        /// </summary>
        [JsonProperty(PropertyName = "measurements")]
        public IList<MeasurementDataDTO> Measurements = new List<MeasurementDataDTO>();

        [JsonProperty(PropertyName = "logData")]
        public IList<SessionLogItemDTO> LogData = new List<SessionLogItemDTO>();

        [JsonProperty(PropertyName = "protocolStateData")]
        public ProtocolStateDataDTO ProtocolStateData = new ProtocolStateDataDTO();

        [JsonProperty(PropertyName = "protocolData")]
        public IList<ProtocolDataPointDTO> ProtocolData = new List<ProtocolDataPointDTO>();
    }

    internal class MeasurementDataDTO
    {
        /// <summary>
        /// Stored under the key device although the member holds the measurement type.
        /// </summary>
        [JsonProperty(PropertyName = "device")]
        public MeasurementType MeasurementType;

        [JsonProperty(PropertyName = "channel")]
        public MeasurementChannel MeasurementChannel;

        [JsonProperty(PropertyName = "points")]
        public IList<MeasurementDataPointDTO> DataPoints = new List<MeasurementDataPointDTO>();

        [JsonProperty(PropertyName = "devices")]
        public IList<string> DeviceIdentifiers = new List<string>();
    }

    internal class MeasurementDataPointDTO
    {
        /// <summary>
        /// Points use the one-letter keys t and v, so each of the many repeated points takes few
        /// bytes in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public TimeSpan Time;

        [JsonProperty(PropertyName = "v")]
        public float Value;
    }

    internal class ProtocolDataPointDTO : IEquatable<ProtocolDataPointDTO>
    {
        [JsonProperty(PropertyName = "phaseId")]
        public string PhaseId;

        [JsonProperty(PropertyName = "phaseType")]
        public ProtocolPhaseType PhaseType;

        [JsonProperty(PropertyName = "stepType")]
        public ProtocolStepType StepType;

        [JsonProperty(PropertyName = "stepNumber")]
        public int StepNumber;

        [JsonProperty(PropertyName = "time")]
        public TimeSpan Time;

        [JsonProperty(PropertyName = "value")]
        public float Value;

        [JsonProperty(PropertyName = "duration")]
        public TimeSpan ExpectedDuration;

        /// <summary>
        /// Compares every field, with Value going through MathUtil.FloatEquals instead of ==.
        /// </summary>
        public bool Equals(ProtocolDataPointDTO other)
        {
            return
                string.Equals(PhaseId, other.PhaseId) &&
                PhaseType == other.PhaseType &&
                StepType == other.StepType &&
                StepNumber == other.StepNumber &&
                MathUtil.FloatEquals(Value, other.Value) &&
                TimeSpan.Equals(Time, other.Time) &&
                TimeSpan.Equals(ExpectedDuration, other.ExpectedDuration);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolDataPointDTO);
        }

        /// <summary>
        /// Hashes only PhaseId, PhaseType and StepType, all compared in Equals; points that differ
        /// only in time or value share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(PhaseId, PhaseType, StepType);
        }
    }

    internal class ProtocolStateDataDTO : IEquatable<ProtocolStateDataDTO>
    {
        [JsonProperty(PropertyName = "phaseId")]
        public string CurrentPhaseId;

        [JsonProperty(PropertyName = "phaseType")]
        public ProtocolPhaseType CurrentPhaseType;

        [JsonProperty(PropertyName = "currentStepType")]
        public ProtocolStepType CurrentStepType;

        [JsonProperty(PropertyName = "currentStepStartTime")]
        public TimeSpan CurrentStepStartTime;

        [JsonProperty(PropertyName = "currentStepElapsedTime")]
        public TimeSpan CurrentStepElapsedTime;

        [JsonProperty(PropertyName = "currentStepDurationTime")]
        public TimeSpan CurrentStepDurationTime;

        [JsonProperty(PropertyName = "currentStepValue")]
        public float CurrentStepValue;

        [JsonProperty(PropertyName = "currentStepCount")]
        public int CurrentStepCount;

        /// <summary>
        /// Compares all eight fields; a field added to this class has to be added here too.
        /// </summary>
        public bool Equals(ProtocolStateDataDTO other)
        {
            return
                string.Equals(CurrentPhaseId, other.CurrentPhaseId) &&
                CurrentPhaseType == other.CurrentPhaseType &&
                CurrentStepType == other.CurrentStepType &&
                CurrentStepCount == other.CurrentStepCount &&
                MathUtil.FloatEquals(CurrentStepValue, other.CurrentStepValue) &&
                TimeSpan.Equals(CurrentStepStartTime, other.CurrentStepStartTime) &&
                TimeSpan.Equals(CurrentStepElapsedTime, other.CurrentStepElapsedTime) &&
                TimeSpan.Equals(CurrentStepDurationTime, other.CurrentStepDurationTime);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolStateDataDTO);
        }

        public override int GetHashCode()
        {
            // Only the phase id and phase type feed the hash, and both are part of Equals.
            return HashCode.Combine(CurrentPhaseId, CurrentPhaseType);
        }
    }

    /// <summary>
    /// Unlike the other classes here it uses properties, which Newtonsoft maps through JsonProperty
    /// just like fields; Value is a double, while measurement values are float.
    /// </summary>
    internal class SessionLogItemDTO
    {
        [JsonProperty(PropertyName = "time")]
        public TimeSpan Time { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "value")]
        public double Value { get; set; }

        [JsonProperty(PropertyName = "detail")]
        public string Detail { get; set; }
    }
}
