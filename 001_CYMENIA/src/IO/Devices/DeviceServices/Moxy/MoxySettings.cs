/*
 * Settings for the muscle oxygen service, serialized with Json.NET, with no fields of its own.
 */
namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    using Newtonsoft.Json;

    [JsonObject]
    public class MoxySettings : BaseDeviceServiceSettings
    {
    }
}
