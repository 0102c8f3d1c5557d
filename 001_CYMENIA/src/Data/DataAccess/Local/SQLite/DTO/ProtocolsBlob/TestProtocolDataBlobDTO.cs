/*
 * Defines the JSON stored for a test protocol: a versioned blob holding one ProtocolPlanDTO, which
 * lists phases with their settings, plus typed metadata fields. Every class has value equality:
 * scalars with ==, floats through MathUtil.FloatEquals, collections through
 * CollectionExtensions.SafeSequenceEqual, and the nested plan through its own Equals. Each
 * GetHashCode uses only fields that its Equals also compares.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO.ProtocolsBlob
{
    internal static class ProtocolDataBlobFormats
    {
        /// <summary>
        /// Format tag for new ProtocolDataBlobDTO objects; ProtocolPlanDTO keeps a separate format
        /// field of its own that also starts as "1".
        /// </summary>
        public static readonly string LastestVersion = "1";
    }

    internal class ProtocolDataBlobDTO : IEquatable<ProtocolDataBlobDTO>
    {
        [JsonProperty(PropertyName = "format")]
        public string Format = ProtocolDataBlobFormats.LastestVersion;

        [JsonProperty(PropertyName = "plan")]
        public ProtocolPlanDTO Plan;

        public bool Equals(ProtocolDataBlobDTO other)
        {
            // The static object.Equals for Plan means two null plans count as equal, and a single
            // null gives false without a throw.
            return
                string.Equals(Format, other.Format) &&
                Equals(Plan, other.Plan);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolDataBlobDTO);
        }

        public override int GetHashCode()
        {
            // Plan contributes through ProtocolPlanDTO.GetHashCode.
            return HashCode.Combine(Format, Plan);
        }
    }

    public class ProtocolMetaFieldDTO : IEquatable<ProtocolMetaFieldDTO>
    {
        [JsonProperty(PropertyName = "type")]
        public ProtocolMetaFieldType Type;

        [JsonProperty(PropertyName = "value")]
        public string Value;

        public bool Equals(ProtocolMetaFieldDTO other)
        {
            return
                string.Equals(Value, other.Value) &&
                Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolMetaFieldDTO);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, Value);
        }
    }

    public class ProtocolPhaseDTO : IEquatable<ProtocolPhaseDTO>
    {
        [JsonProperty(PropertyName = "id")]
        public string Id;

        [JsonProperty(PropertyName = "phaseType")]
        public ProtocolPhaseType PhaseType;

        /// <summary>
        /// Has no initializer, so Settings stays null unless it is set or present in the JSON;
        /// Newtonsoft fills an IEnumerable member with a List.
        /// </summary>
        [JsonProperty(PropertyName = "settings")]
        public IEnumerable<ProtocolSettingDTO> Settings;

        [JsonProperty(PropertyName = "canSkip")]
        public bool CanSkip;

        [JsonProperty(PropertyName = "canSkipStep")]
        public bool CanSkipStep;

        public bool Equals(ProtocolPhaseDTO other)
        {
            return
                string.Equals(Id, other.Id) &&
                PhaseType == other.PhaseType &&
                CanSkip == other.CanSkip &&
                CanSkipStep == other.CanSkipStep &&
                CYMENIA.Common.Util.CollectionExtensions.SafeSequenceEqual(Settings, other.Settings);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolPhaseDTO);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, PhaseType);
        }
    }

    /// <summary>
    /// A full protocol plan: its type, sub type, intensity type, ordered phases and metadata.
    /// </summary>
    public class ProtocolPlanDTO : IEquatable<ProtocolPlanDTO>
    {
        [JsonProperty(PropertyName = "format")]
        public string Format = "1";

        [JsonProperty(PropertyName = "type")]
        public ProtocolPlanType Type;

        [JsonProperty(PropertyName = "subType")]
        public ProtocolPlanSubType SubType;

        /// <summary>
        /// Declared as IEnumerable but starts as an empty List.
        /// </summary>
        [JsonProperty(PropertyName = "phases")]
        public IEnumerable<ProtocolPhaseDTO> Phases = new List<ProtocolPhaseDTO>();

        [JsonProperty(PropertyName = "intensityType")]
        public ProtocolIntensityType IntensityType;

        [JsonProperty(PropertyName = "metaFields")]
        public IList<ProtocolMetaFieldDTO> MetaFields = new List<ProtocolMetaFieldDTO>();

        public bool Equals(ProtocolPlanDTO other)
        {
            return
                Type == other.Type  &&
                SubType == other.SubType &&
                IntensityType == other.IntensityType &&
                CYMENIA.Common.Util.CollectionExtensions.SafeSequenceEqual(Phases, other.Phases) &&
                CYMENIA.Common.Util.CollectionExtensions.SafeSequenceEqual(MetaFields, other.MetaFields);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolPlanDTO);
        }

        public override int GetHashCode()
        {
            // Hashes Type and IntensityType, both compared in Equals.
            return HashCode.Combine(Type, IntensityType);
        }
    }

    public class ProtocolSettingDTO : IEquatable<ProtocolSettingDTO>
    {
        [JsonProperty(PropertyName = "type")]
        public ProtocolSettingType Type;

        [JsonProperty(PropertyName = "value")]
        public float Value;

        public bool Equals(ProtocolSettingDTO other)
        {
            return
                Type == other.Type &&
                MathUtil.FloatEquals(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as ProtocolSettingDTO);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Value, Type);
        }
    }
}
