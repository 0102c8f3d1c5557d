/*
 * Defines the JSON shape of the app's configuration through Newtonsoft.Json. Each property is
 * bound to the fixed key in its JsonProperty attribute, and those key strings, not the C# names,
 * are the file format, so renaming a key stops an existing file's value from binding. Initializers
 * give a fresh object its starting values, and on reading, a key missing from the file leaves that
 * initializer in place. The session-mark classes at the end nest inside the root object as its
 * marks section.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data.DataAccess.Local.JSON.DTO.Protocols;
using CYMENIA.Data.Email;
using CYMENIA.Data.SessionMarks;
using Newtonsoft.Json;
using CYMENIA.Data.Protocols;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.IO;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.IO.Devices;
using CYMENIA.PDF;

namespace CYMENIA.Data.DataAccess.Local.JSON.DTO
{
    public class ConfigurationDTO
    {
        /// <summary>
        /// Written under format with the same literal that SessionDataDTO and SessionMetaDTO use.
        /// </summary>
        [JsonProperty("format")]
        public readonly string FormatVersion = "3.0.0.0";

        [JsonProperty("databoardList")]
        public IList<Databoard> DataboardCollection { get; set; } = new List<Databoard>();

        [JsonProperty("organizationIdentification")]
        public string CurrentOrganizationIdentification { get; set; }

        [JsonProperty("userIdentification")]
        public string CurrentUserIdentification { get; set; }

        [JsonProperty("volumeCorrectionMode")]
        public VO2VolumeCorrectionMode VolumeCorrectionMode { get; set; }

        [JsonProperty("autoRecalibrationMode")]
        public VO2AutoRecalibrationMode AutoRecalibrationMode { get; set; }

        [JsonProperty("idleTimeoutMode")]
        public VO2IdleTimeoutModes IdleTimeoutMode { get; set; }

        [JsonProperty("emailReportStyle")]
        public EmailReportStyle EmailReportStyle { get; set; }

        [JsonProperty("tableFormat")]
        public TableFormat TableFormat { get; set; }

        [JsonProperty("autoPauseSessionMode")]
        public AutoPauseSessionModes AutoPauseSessionMode { get; set; }

        [JsonProperty("protocolStepChangedNotificationMode")]
        public ProtocolStepChangedNotificationMode ProtocolStepChangedNotificationMode { get; set; }

        [JsonProperty("dataSyncMode")]
        public DataSyncMode DataSyncMode { get; set; }

        /// <summary>
        /// Null until a time is stored; a file without lastSyncTime reads back as null.
        /// </summary>
        [JsonProperty("lastSyncTime")]
        public DateTime? LastSyncTime { get; set; }

        /// <summary>
        /// Both migration flags start false, so a file lacking these keys reads back with both
        /// false.
        /// </summary>
        [JsonProperty("jsonMigrationComplete")]
        public bool JsonMigrationComplete { get; set; }

        [JsonProperty("localMigrationComplete")]
        public bool LocalMigrationComplete { get; set; }

        [JsonProperty("reportingMode")]
        public VO2ReportingMode ReportingMode { get; set; } = VO2ReportingMode.OnPerson;

        /// <summary>
        /// Defaults to true, so a file without this key keeps forwarding diagnostics chunks.
        /// </summary>
        [JsonProperty("sendMemfaultData")]
        public bool SendMemfaultData { get; set; } = true;

        [JsonProperty("reportLanguage")]
        public CYMENIA.Common.Translation.TranslationLangID ReportLanguage { get; set; } = CYMENIA.Common.Translation.TranslationLangID.EN;

        [JsonProperty("preferredDevices")]
        public IList<string> PreferredDevices { get; set; } = new List<string>();

        [JsonProperty("showStartupPages")]
        public bool ShowStartupPages { get; set; } = true;

        [JsonProperty("showDeviceErrorLevel")]
        public DeviceErrorLevel ShowDeviceErrorLevel { get; set; } = DeviceErrorLevel.Diagnositic;

        [JsonProperty("simulateBluetoothEnabled")]
        public bool SimulateBluetoothEnabled { get; set; } = false;

        [JsonProperty("simulateDevicesEnabled")]
        public bool SimulateDevicesEnabled { get; set; } = false;

        [JsonProperty("venturiSize")]
        public VO2VenturiSize VenturiSize { get; set; } = VO2VenturiSize.Medium;

        [JsonProperty("maskSize")]
        public VO2MaskSize MaskSize { get; set; } = VO2MaskSize.Large;

        /// <summary>
        /// The key is showSummaryPrompt although the property is named for share options; files
        /// carry the key.
        /// </summary>
        [JsonProperty("showSummaryPrompt")]
        public bool ShowShareOptionsPrompt { get; set; } = true;

        /// <summary>
        /// Defaults to 30; nothing here checks the range, so zero or a negative number from a file
        /// passes through unchanged.
        /// </summary>
        [JsonProperty("averageDataIntervalSeconds")]
        public int AverageDataIntervalSeconds { get; set; } = 30;

        [JsonProperty("printPageSize")]
        public PdfPageSize PrintPageSize { get; set; } = PdfPageSize.Letter;

        [JsonProperty("disabledDeviceTypes")]
        public IList<DeviceType> DisabledDeviceTypes { get; set; } = new List<DeviceType>();

        [JsonProperty("lastUsedProtocolPlans")]
        public Dictionary<string, ProtocolPlanDTO> LastUsedProtocolPlans { get; set; } = new Dictionary<string, ProtocolPlanDTO>();

        /// <summary>
        /// The user's own protocols, keyed by their id.
        /// </summary>
        [JsonProperty("disableAnalytics")]
        public bool DisableAnalytics { get; set; }

        [JsonProperty("smoothLiveData")]
        public bool SmoothLiveData { get; set; } = true;

        /// <summary>
        /// Keys are strings and each value is a full plan DTO; an empty map is the starting state.
        /// </summary>
        [JsonProperty("customProtocolPlans")]
        public Dictionary<string, ProtocolPlanDTO> CustomProtocolPlans { get; set; } = new Dictionary<string, ProtocolPlanDTO>();

        /// <summary>
        /// This key is capitalized, DisplayMeasurementUnits, unlike the camel-case keys around it,
        /// and must stay so for saved maps to load.
        /// </summary>
        [JsonProperty("DisplayMeasurementUnits")]
        public IDictionary<MeasurementType, MeasurementUnit> DisplayMeasurementUnits { get; set; } = new Dictionary<MeasurementType, MeasurementUnit>();

        [JsonProperty("inProgressSessionIdentifiers")]
        public IDictionary<string, string> InProgressSessionIdentifiers { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The cloud user and token strings start as string.Empty rather than null, though an
        /// explicit null in a file still sets null.
        /// </summary>
        [JsonProperty("currentCloudUserIdentification")]
        public string CurrentCloudUserIdentification { get; set; } = string.Empty;

        [JsonProperty("currentCloudUserName")]
        public string CurrentCloudUserName { get; set; } = string.Empty;
        
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; } = string.Empty;

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; } = string.Empty;

        /// <summary>
        /// DateTime.MinValue sits earlier than any real clock reading, so an unset expiration
        /// compares as already past.
        /// </summary>
        [JsonProperty("accessTokenExpiration")]
        public DateTime AccessTokenExpiration { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The key items also names the inner list, so the file nests as items holding an object
        /// whose own items is the list of marks.
        /// </summary>
        [JsonProperty("items")]
        public SessionMarksConfigurationDTO MarksConfiguration { get; set; } = new SessionMarksConfigurationDTO();
    }


    /// <summary>
    /// Wraps the marks list so the section can be its own JSON object.
    /// </summary>
    public class SessionMarksConfigurationDTO
    {
        [JsonProperty("items")]
        public IList<SessionMarksItemConfigurationDTO> Items { get; set; } = new List<SessionMarksItemConfigurationDTO>();
    }

    /// <summary>
    /// One configured mark: its type paired with a label string.
    /// </summary>
    public class SessionMarksItemConfigurationDTO
    {
        [JsonProperty("type")]
        public SessionMarkType Type { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
