/*
 * Newtonsoft maps each field to the JSON key given; Format starts as "1" and is overwritten when
 * the JSON has a format value.
 */
using Newtonsoft.Json;


namespace CYMENIA.Data.DataAccess.Local.JSON.DTO.Protocols {
    public class ProtocolConfigurationDTO {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("format")]
        public string Format = "1";

        [JsonProperty("sortOrder")]
        public int SortOrder;

        [JsonProperty("plan")]
        public ProtocolPlanDTO ProtocolPlan;
    }
}
