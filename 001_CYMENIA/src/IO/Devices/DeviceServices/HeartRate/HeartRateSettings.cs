/*
 * Settings for the heart rate service, serialized with Json.NET, adding nothing to the base
 * settings.
 */
namespace CYMENIA.IO.Devices.DeviceServices.HeartRate
{
    using Newtonsoft.Json;
    using CYMENIA.Common;

    [JsonObject]
    public class HeartRateSettings : BaseDeviceServiceSettings
    {
        public HeartRateSettings()
        {
        }
    }
}
