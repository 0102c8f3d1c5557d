/*
 * Settings type for the core body handler; it adds nothing to the base device service settings.
 */
using Newtonsoft.Json;

namespace CYMENIA.IO.Devices.DeviceServices.CoreBody
{
    [JsonObject]
    public class CoreBodySettings : BaseDeviceServiceSettings
    {
        public CoreBodySettings() {

        }
    }
}
