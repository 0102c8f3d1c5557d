/*
 * Holds JSON-serializable speed and cadence sensor settings. The constructor values act as
 * defaults for any camelCase key missing from stored JSON.
 */
using Newtonsoft.Json;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA {
    [JsonObject]
    public class SpeedCadenceSettings : BaseDeviceServiceSettings {

        public SpeedCadenceSettings()
        {
            this.WheelCircumference = 2.096f; //2.096 meters

            // Off by default, so readings are not interpreted as Moxy unless this is set.
            this.InterpretAsMoxy = false;

            // Both channels are recorded unless the user turns one off on the more-info page.
            this.RecordCadence = true;
            this.RecordSpeed = true;
        }

        /// <summary>
        /// Renaming a key leaves values saved under the old name unread, so they fall back to the
        /// constructor default.
        /// </summary>
        [JsonProperty("wheelCircumference")]
        public float WheelCircumference {
            get;
            set;
        }

        [JsonProperty("interpretAsMoxy")]
        public bool InterpretAsMoxy {
            get;
            set;
        }

        [JsonProperty("recordCadence")]
        public bool RecordCadence {
            get;
            set;
        }

        [JsonProperty("recordSpeed")]
        public bool RecordSpeed {
            get;
            set;
        }

    }
}
