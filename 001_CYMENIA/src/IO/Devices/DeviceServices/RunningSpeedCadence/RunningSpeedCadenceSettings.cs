/*
 * Settings for the running speed and cadence service, serialized with Json.NET, with no fields of
 * its own.
 */
namespace CYMENIA.IO.Devices.DeviceServices.RunningSpeedCadence
{
    using Newtonsoft.Json;

    [JsonObject]
    public class RunningSpeedCadenceSettings : BaseDeviceServiceSettings
    {
    }
}
