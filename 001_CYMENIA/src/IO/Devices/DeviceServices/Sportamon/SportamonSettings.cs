/*
 * Settings for the Sportamon handler; adds nothing to BaseDeviceServiceSettings and is serialized
 * as a JSON object.
 */
using Newtonsoft.Json;

namespace CYMENIA.IO.Devices.DeviceServices.Sportamon
{
    [JsonObject]
    public class SportamonSettings : BaseDeviceServiceSettings
    {
        public SportamonSettings() { }
    }
}
