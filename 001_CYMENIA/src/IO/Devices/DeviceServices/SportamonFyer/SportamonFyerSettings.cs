/*
 * Settings for the Sportamon Fyer handler; adds nothing to BaseDeviceServiceSettings and is
 * serialized as a JSON object.
 */
using Newtonsoft.Json;

namespace CYMENIA.IO.Devices.DeviceServices.SportamonFyer
{
    [JsonObject]
    public class SportamonFyerSettings : BaseDeviceServiceSettings
    {
        public SportamonFyerSettings() { }
    }
}
