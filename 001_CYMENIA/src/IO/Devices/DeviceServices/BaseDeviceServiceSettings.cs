/*
 * Holds the settings all device services share, stored as JSON; a new instance starts enabled on
 * the Default measurement channel.
 */
using Newtonsoft.Json;
using CYMENIA.Common.Data;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices.DeviceServices
{
    [JsonObject]
    public class BaseDeviceServiceSettings : IDeviceSetting
    {
        #region Constructor

        public BaseDeviceServiceSettings()
        {
            Enabled = true;
            MeasurementChannel = MeasurementChannel.Default;
        }
        #endregion

        #region Methods

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// This key string is what saved settings contain, so changing it would stop existing
        /// stored values from loading.
        /// </summary>
        [JsonProperty("measureumentChannel")]
        public MeasurementChannel MeasurementChannel { get; set; }

        #endregion
    }
}
