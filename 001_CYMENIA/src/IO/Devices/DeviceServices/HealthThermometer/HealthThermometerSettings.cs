/*
 * Thermometer handler settings that add nothing to the base class, marked for Json.NET
 * serialization.
 */
using Newtonsoft.Json;

namespace CYMENIA.IO.Devices.DeviceServices.HealthThermometer
{
    [JsonObject]
    public class HealthThermometerSettings : BaseDeviceServiceSettings
    {
        public HealthThermometerSettings() { }
    }
}
