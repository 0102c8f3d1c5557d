/*
 * Describes a session's devices as a versioned JSON blob: DeviceMetaBlobDTO carries a format tag
 * and a list of DeviceMetaDTO entries, each holding a device's identifiers, names and maker
 * details as strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal static class DeviceMetaBlobFormats
    {
        /// <summary>
        /// Written into each new DeviceMetaBlobDTO as its format tag.
        /// </summary>
        public static readonly string LastestVersion = "1";
    }

    internal class DeviceMetaBlobDTO
    {
        [JsonProperty(PropertyName = "format")]
        public string Format = DeviceMetaBlobFormats.LastestVersion;

        /// <summary>
        /// Starts as an empty list, so a blob with no devices serializes an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "devices")]
        public IList<DeviceMetaDTO> Devices = new List<DeviceMetaDTO>();
    }

    public class DeviceMetaDTO
    {
        [JsonProperty(PropertyName = "uniqueIdentifier")]
        public string UniqueIdentifier;

        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName;

        [JsonProperty(PropertyName = "systemID")]
        public string SystemID;

        [JsonProperty(PropertyName = "modelNumber")]
        public string ModelNumber;

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber;

        [JsonProperty(PropertyName = "manufacturerName")]
        public string ManufacturerName;

        [JsonProperty(PropertyName = "userDescription")]
        public string UserDescription;
    }
}
