using Newtonsoft.Json;
using CYMENIA.Common.Data.Device;

namespace CYMENIA.IO.Devices.DeviceServices.Sportamon
{
    [JsonObject]
    public class SportamonSettings : BaseDeviceServiceSettings
    {
        public SportamonSettings() { }
    }
}
