/*
 * Device setting that stores one description string, empty on construction, serialized as JSON.
 */
using Newtonsoft.Json;

namespace CYMENIA.Data
{
    [JsonObject]
    public class UserDeviceSettings : IDeviceSetting
    {
        public UserDeviceSettings()
        {
            UserDescription = string.Empty;
        }

        public string UserDescription { get; set; }
    }
}
