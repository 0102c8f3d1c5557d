/*
 * Holds JSON-serializable geolocation service settings. Newtonsoft calls this constructor first,
 * so its values remain for any key missing from the stored JSON.
 */
using Newtonsoft.Json;
using CYMENIA.IO.Devices.DeviceServices;
namespace CYMENIA {
    [JsonObject]
    public class GeoLocationSettings : BaseDeviceServiceSettings {

        public GeoLocationSettings()
        {
            this.DistanceAccuracy = 100f; //100 meters
            this.DistanceMovement = 30f; // 30 meters

            this.ElevationAccuracy = 18f; //18 meters
        }


        /// <summary>
        /// These keys are PascalCase, unlike the camelCase keys of the speed and cadence settings.
        /// </summary>
        [JsonProperty("DistanceAccuracy")]
        public float DistanceAccuracy {
            get;
            set;
        }

        [JsonProperty("DistanceMovement")]
        public float DistanceMovement {
            get;
            set;
        }

        [JsonProperty("ElevationAccuracy")]
        public float ElevationAccuracy {
            get;
            set;
        }

    }
}
