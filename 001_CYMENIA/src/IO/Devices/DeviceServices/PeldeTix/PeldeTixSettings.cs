/*
 * Holds per-device analyzer settings that Newtonsoft.Json reads and writes under fixed camelCase
 * keys. The constructor first gives every property a built-in default. If a current configuration
 * exists, it then overwrites the six mode and size settings from it. The two syringe values always
 * start from the class constants and are never taken from configuration.
 */
using Newtonsoft.Json;
using CYMENIA.Common.Data;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Analyzer settings kept per device. A new instance starts from the app configuration, so
    /// storing a fresh instance pushes the configured venturi, mask, timeout and reporting mode to
    /// the device. The syringe defaults are ten breaths of a 3 L syringe.
    /// </summary>
    [JsonObject]
    public class PeldeTixSettings : BaseDeviceServiceSettings
    {
        public const int DefaultSyringeBreathCount = 10;
        public const float DefaultSyringeGoalVolume = 3f;

        /// <summary>
        /// Hard defaults come first so that every property has a value even when no configuration
        /// is loaded. The order matters because the block below overwrites them.
        /// </summary>
        public PeldeTixSettings()
        {
            VenturiSize = VO2VenturiSize.Medium;
            MaskSize = VO2MaskSize.Medium;
            VolumeCorrectionMode = VO2VolumeCorrectionMode.BTPS;
            AutoRecalibrationMode = VO2AutoRecalibrationMode.Disabled;
            IdleTimeoutMode = VO2IdleTimeoutModes.Enabled;
            ReportingMode = VO2ReportingMode.OnPerson;
            SyringeBreathCount = DefaultSyringeBreathCount;
            SyringeGoalVolume = DefaultSyringeGoalVolume;

            var configuration = ConfigurationManager.Current;
            if (configuration != null)
            {
                VenturiSize = configuration.VenturiSize;
                MaskSize = configuration.MaskSize;
                VolumeCorrectionMode = configuration.VolumeCorrectionMode;
                AutoRecalibrationMode = configuration.AutoRecalibrationMode;
                IdleTimeoutMode = configuration.IdleTimeoutMode;
                ReportingMode = configuration.ReportingMode;
            }
        }

        /// <summary>
        /// This attribute fixes the JSON key, so renaming the property still lets stored settings
        /// be read.
        /// </summary>
        [JsonProperty("venturiSize")]
        public VO2VenturiSize VenturiSize { get; set; }

        [JsonProperty("maskSize")]
        public VO2MaskSize MaskSize { get; set; }

        [JsonProperty("volumeCorrectionMode")]
        public VO2VolumeCorrectionMode VolumeCorrectionMode { get; set; }

        [JsonProperty("autoRecalibrationMode")]
        public VO2AutoRecalibrationMode AutoRecalibrationMode { get; set; }

        [JsonProperty("idleTimeoutMode")]
        public VO2IdleTimeoutModes IdleTimeoutMode { get; set; }

        [JsonProperty("reportingMode")]
        public VO2ReportingMode ReportingMode { get; set; }

        /// <summary>
        /// No range check is made here. A value read from JSON replaces the default of 10 after the
        /// constructor runs.
        /// </summary>
        [JsonProperty("syringeBreathCount")]
        public int SyringeBreathCount { get; set; }

        /// <summary>
        /// Litres.
        /// </summary>
        [JsonProperty("syringeGoalVolume")]
        public float SyringeGoalVolume { get; set; }
    }
}
