/*
 * Describes protocol plans for JSON through Newtonsoft.Json: a plan holds phases, each phase holds
 * typed float settings, and the plan also carries typed meta fields. ProtocolStateDataDTO stands
 * apart, recording the phase and step in progress with its times, value and count.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;
using Newtonsoft.Json;

namespace CYMENIA.Data.DataAccess.Local.JSON.DTO.Protocols
{
    public class ProtocolMetaFieldDTO
    {
        [JsonProperty("type")]
        public ProtocolMetaFieldType Type;

        /// <summary>
        /// Declared as object, so after reading, its concrete type follows the JSON token; for
        /// instance, a whole number arrives as long, not int.
        /// </summary>
        [JsonProperty("value")]
        public object Value;
    }

    public class ProtocolPhaseDTO
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("phaseType")]
        public ProtocolPhaseType PhaseType;

        /// <summary>
        /// No initializer, so a phase read without a settings key has null here, unlike Phases and
        /// MetaFields on the plan.
        /// </summary>
        [JsonProperty("settings")]
        public IEnumerable<ProtocolSettingDTO> Settings;

        [JsonProperty("canSkip")]
        public bool CanSkip;

        [JsonProperty("canSkipStep")]
        public bool CanSkipStep;
    }

    public class ProtocolPlanDTO
    {
        [JsonProperty("type")]
        public ProtocolPlanType Type;

        [JsonProperty("subType")]
        public ProtocolPlanSubType SubType;

        [JsonProperty("intensityType")]
        public ProtocolIntensityType IntensityType;
        
        /// <summary>
        /// Starts as the string 1; a value in the file replaces it.
        /// </summary>
        [JsonProperty("format")]
        public string Format = "1";

        [JsonProperty("phases")]
        public IEnumerable<ProtocolPhaseDTO> Phases = new List<ProtocolPhaseDTO>();

        [JsonProperty("metaFields")]
        public IList<ProtocolMetaFieldDTO> MetaFields = new List<ProtocolMetaFieldDTO>();
    }

    public class ProtocolSettingDTO
    {
        [JsonProperty("type")]
        public ProtocolSettingType Type;

        [JsonProperty("value")]
        public float Value;
    }

    public class ProtocolStateDataDTO
    {
        [JsonProperty("phaseId")]
        public string ProtocolPhaseId;

        [JsonProperty("phaseType")]
        public ProtocolPhaseType ProtocolPhaseType;

        [JsonProperty("currentStepType")]
        public ProtocolStepType CurrentStepType;

        [JsonProperty("currentStepStartTime")]
        public System.TimeSpan CurrentStepStartTime;

        [JsonProperty("currentStepElapsedTime")]
        public System.TimeSpan CurrentStepElapsedTime;

        [JsonProperty("currentStepDurationTime")]
        public System.TimeSpan CurrentStepDurationTime;

        [JsonProperty("currentStepValue")]
        public float CurrentStepValue;

        [JsonProperty("currentStepCount")]
        public int CurrentStepCount;
    }
}
