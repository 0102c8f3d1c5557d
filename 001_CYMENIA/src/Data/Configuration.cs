/*
 * Holds the app's settings in one object: device preferences, analyzer options, report and export
 * choices, cloud sign-in state, per-user last-used protocol choices and the databoard layouts. The
 * large constructor copies each incoming collection into a new one it owns. It then adds two
 * default databoards when none were given and loads the preferred device ids into a concurrent
 * set. Most values are plain properties; ConfigurationManager keeps the loaded instance and saves
 * it. Changing a display unit also broadcasts DisplayMeasurementUnitChangedEvent so receivers can
 * react.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Email;
using CYMENIA.Data.Protocols;
using CYMENIA.Data.SessionMarks;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.PDF;
using CYMENIA.Core.Message;

using Xamarin.Forms;

namespace CYMENIA.Data
{
    public sealed class Configuration
    {
        /// <summary>
        /// Defaults for a first run. No databoards are given, so the two default boards get built.
        /// It also sets 30-second averaging, A3 print pages, sync enabled, no signed-in user or
        /// tokens and token expiry at DateTime.MinValue. The marks configuration is null, which the
        /// main constructor replaces with a new SessionMarksConfiguration.
        /// </summary>
        public Configuration()
            : this(new List<Databoard>(),          // Databoards
                new List<string>(),                // PreferredDevices
                true,                              // Show startup pages
                null,                              // Current Organization Identification
                null,                              // Current user identifier
                DeviceErrorLevel.Diagnositic,      // Show device error level
                VO2VenturiSize.Medium,             // Venturi size
                VO2VolumeCorrectionMode.BTPS,      // Fully corrected volume level
                VO2MaskSize.Medium,                // CYMENIA mask size
                VO2AutoRecalibrationMode.Disabled, // how often system auto re-calibrates.
                VO2IdleTimeoutModes.Disabled,      // how long the system will wait on idle before entering a low power mode.
                true,                              // Show share options prompt
                30,                                // Average data interval seconds
                PdfPageSize.A3,                    // Page size for printing
                EmailReportStyle.Simple,           // Default style for email reports
                TableFormat.CSV,                   // Output format for email attachments
                AutoPauseSessionModes.Enabled,     // Sessions auto-pause feature
                ProtocolStepChangedNotificationMode.Both,
                new Dictionary<string, IProtocolPlan>(),
                new Dictionary<MeasurementType, MeasurementUnit>(),
                new List<DeviceType>(),            // disabled device types
                new Dictionary<string, string>(),  // In-Progress Session Ids
                DataSyncMode.Enabled,              // Device specific sync mode
                null,                              // Last Sync Time
                null,                              // Current cloud user identifier
                null,                              // Current cloud user name
                null,                              // Oauth access token
                null,                              // OAuth refresh token
                DateTime.MinValue,
                false,                              // sqlite data migration status
                false,                             // Simulated bluetooth mode
                false,                             // Simulated devices mode
                null
            )
        {
        }

        /// <summary>
        /// databoards and preferredDevices are enumerated without a null check, so both must be
        /// non-null; the list and dictionary arguments for plans, units, disabled types and session
        /// ids may be null and then become empty. Each collection is copied into a new instance, so
        /// later changes to the caller's collections do not reach this configuration, though the
        /// items inside are the same objects.
        /// </summary>
        public Configuration(IList<Databoard> databoards,
                             IList<string> preferredDevices,
                             bool showStartupPages,
                             string currentOrganizationIdentification,
                             string currentUserIdentification,
                             DeviceErrorLevel showDeviceErrorLevel,
                             VO2VenturiSize venturiSize,
                             VO2VolumeCorrectionMode volumeCorrectionMode,
                             VO2MaskSize maskSize,
                             VO2AutoRecalibrationMode autoRecalibrationMode,
                             VO2IdleTimeoutModes idleTimeoutMode,
                             bool showShareOptionsPrompt,
                             int averageDataIntervalSeconds,
                             PdfPageSize printPageSize,
                             EmailReportStyle emailReportStyle,
                             TableFormat tableFormat,
                             AutoPauseSessionModes autoPauseSessionMode,
                             ProtocolStepChangedNotificationMode protocolStepChangedNotificationMode,
                             IDictionary<string, IProtocolPlan> lastUsedProtocolPlans,
                             IDictionary<MeasurementType, MeasurementUnit> displayMeasurementUnits,
                             IList<DeviceType> disabledDeviceTypes,
                             IDictionary<string, string> inProgressSessionIds,
                             DataSyncMode syncMode,
                             DateTime? lastSyncTime,
                             string currentCloudUserIdentification,
                             string currentCloudUserName,
                             string accessToken,
                             string refreshToken,
                             DateTime accessTokenExpiration,
                             bool jsonMigrationComplete,
                             bool simulateBluetoothEnabled,
                             bool simulateDevicesEnabled,
                             SessionMarksConfiguration marksConfiguration)
        {
            // Created before anything else because ValidatePreferredDevices, at the end of the
            // constructor, writes into it.
            _concurrentPreferredDevices = new ConcurrentDictionary<string, string>();
            ShowStartupPages = showStartupPages;
            CurrentUserIdentification = currentUserIdentification;
            ShowDeviceErrorLevel = showDeviceErrorLevel;
            VenturiSize = venturiSize;
            VolumeCorrectionMode = volumeCorrectionMode;
            MaskSize = maskSize;
            AutoRecalibrationMode = autoRecalibrationMode;
            IdleTimeoutMode = idleTimeoutMode;
            ShowShareOptionsPrompt = showShareOptionsPrompt;
            AverageDataIntervalSeconds = averageDataIntervalSeconds;
            PrintPageSize = printPageSize;
            EmailReportStyle = emailReportStyle;
            TableFormat = tableFormat;
            AutoPauseSessionMode = autoPauseSessionMode;
            ProtocolStepChangedNotificationMode = protocolStepChangedNotificationMode;
            DisabledDeviceTypes = (disabledDeviceTypes != null) ? new List<DeviceType>(disabledDeviceTypes) : new List<DeviceType>();
            DisplayMeasurementUnits = (displayMeasurementUnits != null) ? new Dictionary<MeasurementType, MeasurementUnit>(displayMeasurementUnits) : new Dictionary<MeasurementType, MeasurementUnit>();
            LastUsedProtocolPlans = lastUsedProtocolPlans != null ? new Dictionary<string, IProtocolPlan>(lastUsedProtocolPlans) : new Dictionary<string, IProtocolPlan>();
            InProgressSessionIdentifiers = (inProgressSessionIds != null) ? new Dictionary<string, string>(inProgressSessionIds) : new Dictionary<string, string>();
            DataSyncMode = syncMode;
            LastSyncTime = lastSyncTime;
            JsonMigrationComplete = jsonMigrationComplete;
            CurrentOrganizationIdentification = currentOrganizationIdentification;

            // Cloud sign-in state and tokens are stored exactly as given, null included.
            CurrentCloudUserIdentification = currentCloudUserIdentification;
            CurrentCloudUserName = currentCloudUserName;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiration = accessTokenExpiration;
            SimulateBluetoothEnabled = simulateBluetoothEnabled;
            SimulateDevicesEnabled = simulateDevicesEnabled;


            // Filled before InitDataboard runs, which adds the default boards only when this
            // collection is still empty, e.g. when an empty list was passed in.
            DataboardCollection = new ObservableCollection<Databoard>();
            foreach(var x in databoards) { DataboardCollection.Add(x); }
            InitDataboard();
            ValidatePreferredDevices(preferredDevices);

            // Only the constructor assigns MarksConfiguration, so after this line it is never
            // null.
            MarksConfiguration = marksConfiguration ?? new SessionMarksConfiguration();
        }

        public bool ShowStartupPages { get; set; }

        public string CurrentUserIdentification { get; set; }

        public DeviceErrorLevel ShowDeviceErrorLevel { get; set; }

        public VO2VenturiSize VenturiSize { get; set; }

        public VO2MaskSize MaskSize { get; set; }

        public VO2VolumeCorrectionMode VolumeCorrectionMode { get; set; }

        public VO2AutoRecalibrationMode AutoRecalibrationMode { get; set; }

        public VO2IdleTimeoutModes IdleTimeoutMode { get; set; }

        public bool ShowShareOptionsPrompt { get; set; }

        /// <summary>
        /// Taken from the constructor; the parameterless constructor passes 30.
        /// </summary>
        public int AverageDataIntervalSeconds { get; set; }

        public PdfPageSize PrintPageSize { get; set; }

        public EmailReportStyle EmailReportStyle { get; set; }

        public TableFormat TableFormat { get; set; }

        public AutoPauseSessionModes AutoPauseSessionMode { get; set; }

        public ProtocolStepChangedNotificationMode ProtocolStepChangedNotificationMode { get; set; }

        /// <summary>
        /// Getter-only, yet the dictionary itself can be changed. Entries are keyed by plan type
        /// name, followed by '-' and the user's identification when a user is given.
        /// </summary>
        public Dictionary<string, IProtocolPlan> LastUsedProtocolPlans { get; }

        public Dictionary<MeasurementType, MeasurementUnit> DisplayMeasurementUnits { get; }

        public ObservableCollection<Databoard> DataboardCollection { get; }

        public IList<DeviceType> DisabledDeviceTypes { get; }

        public Dictionary<string, string> InProgressSessionIdentifiers { get; }


        public DataSyncMode DataSyncMode { get; set; }


        /// <summary>
        /// Null while no sync time has been recorded; the parameterless constructor starts with
        /// null.
        /// </summary>
        public DateTime? LastSyncTime { get; set; }


        public string CurrentCloudUserIdentification { get; set; }

        public string CurrentCloudUserName { get; set; }

        /// <summary>
        /// Not a constructor parameter, like LocalMigrationComplete and the properties with
        /// initializers below; a new instance starts with false here.
        /// </summary>
        public bool CurrentCloudUserTermsAccepted { get; set; }

        public bool CurrentCloudUserPrivacyAccepted { get; set; }

        public string CurrentOrganizationIdentification { get; set; }


        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime AccessTokenExpiration { get; set; }


        public bool JsonMigrationComplete { get; set; }

        /// <summary>
        /// Set once the offline (local) database has been copied to the cloud account.
        /// </summary>
        public bool LocalMigrationComplete { get; set; }

        /// <summary>
        /// How the analyzer reports its volumes; handed to its device settings.
        /// </summary>
        public VO2ReportingMode ReportingMode { get; set; } = VO2ReportingMode.OnPerson;

        /// <summary>
        /// Whether diagnostics chunks from the analyzer are uploaded; on unless turned off.
        /// </summary>
        public bool SendMemfaultData { get; set; } = true;

        /// <summary>
        /// Language of the session reports (share options page); English unless chosen.
        /// </summary>
        public CYMENIA.Common.Translation.TranslationLangID ReportLanguage { get; set; } = CYMENIA.Common.Translation.TranslationLangID.EN;

        /// <summary>
        /// Set once an analyzer that measures VCO2 has been connected.
        /// </summary>
        public bool VCO2MeasurementsEnabled { get; set; }

        /// <summary>
        /// Last activity type per protocol type and user, keyed like LastUsedProtocolPlans.
        /// </summary>
        public Dictionary<string, ActivityType> LastUsedActivityTypes { get; } = new Dictionary<string, ActivityType>();


        public bool SimulateBluetoothEnabled { get; set; }

        public bool SimulateDevicesEnabled { get; set; }

        public SessionMarksConfiguration MarksConfiguration { get; private set; }


        /// <summary>
        /// Builds a new list of the ids on every read, in no defined order; adding to or removing
        /// from that list does not change the stored set, so use AddPreferredDevice and
        /// RemovePreferredDevice.
        /// </summary>
        public IList<string> PreferredDevices => _concurrentPreferredDevices.Keys.ToList();

        public void AddPreferredDevice(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return;

            // The dictionary acts as a thread-safe set with the id as both key and value, so
            // adding an id already present keeps a single entry. Ids compare case-sensitively.
            _concurrentPreferredDevices.AddOrUpdate(deviceId, deviceId, (k, v) => k);
        }

        public void RemovePreferredDevice(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return;

            // Removing an id that is not stored does nothing.
            _concurrentPreferredDevices.TryRemove(deviceId, out _);
        }

        public bool IsPreferredDevice(string deviceId)
        {
            // Blank ids are never stored, so they answer false without a lookup.
            if (string.IsNullOrWhiteSpace(deviceId))
                return false;

            return _concurrentPreferredDevices.ContainsKey(deviceId);
        }

        /// <summary>
        /// Builds a new list on each call, keeping the order of IOHelper.DeviceTypes and dropping
        /// every type found in DisabledDeviceTypes.
        /// </summary>
        public List<DeviceType> GetEnabledDeviceTypes()
        {
            // Unknown is never offered, even when not disabled.
            return IOHelper.DeviceTypes.Where(x => { return ((!DisabledDeviceTypes.Contains(x)) && (x != DeviceType.Unknown)); }).ToList();
        }

        private void ValidatePreferredDevices(IList<string> deviceIdentifiers)
        {
            // Blank ids are dropped and duplicates collapse into one entry; e.g. ["A", " ", "A",
            // "B"] stores A and B.
            foreach (var deviceId in deviceIdentifiers.Where(x => { return (!string.IsNullOrWhiteSpace(x)); }).ToList()) // need to enumerate here.
                _concurrentPreferredDevices.AddOrUpdate(deviceId, deviceId, (k, v) => k);
        }


        /// <summary>
        /// plan must be non-null because its Type builds the key. For plan type None and a user
        /// whose identification is "42" the key is "None-42"; without a user it is "None". An entry
        /// already under that key is overwritten.
        /// </summary>
        public void AddLastUsedProtocolPlan(IProtocolPlan plan, Athlete user)
        {
            var planKey = plan.Type.ToString();
            if (user != null)
                planKey = planKey + "-" + user.Identification;

            LastUsedProtocolPlans[planKey] = plan;
        }

        /// <summary>
        /// A null plan counts as plan type None.
        /// </summary>
        public void AddLastUsedActivityType(IProtocolPlan plan, Athlete user, ActivityType activityType)
        {
            // Overwrites any activity stored under the same key. GetLastUsedActivityType builds
            // its key through the same GetLastUsedKey, so a value stored here is found there.
            LastUsedActivityTypes[GetLastUsedKey(plan?.Type ?? ProtocolPlanType.None, user)] = activityType;
        }

        /// <summary>
        /// Null when none was stored for this protocol type and user.
        /// </summary>
        public ActivityType? GetLastUsedActivityType(IProtocolPlan plan, Athlete user)
        {
            return LastUsedActivityTypes.TryGetValue(GetLastUsedKey(plan?.Type ?? ProtocolPlanType.None, user), out var value) ? value : (ActivityType?)null;
        }

        private static string GetLastUsedKey(ProtocolPlanType planType, Athlete user)
        {
            // The enum turns into its name through string concatenation, e.g. None with user "42"
            // gives "None-42", matching the keys built inline for protocol plans.
            return user != null ? planType + "-" + user.Identification : planType.ToString();
        }

        /// <summary>
        /// Gas percentages of the calibration tank the user last entered (gas tank calibration step);
        /// a common calibration gas (16% O2, 4% CO2) until then.
        /// </summary>
        public double TankO2Percentage { get; set; } = 16.0;
        public double TankCO2Percentage { get; set; } = 4.0;

        /// <summary>
        /// True when the user switched analytics off in the settings.
        /// </summary>
        public bool DisableAnalytics { get; set; }

        /// <summary>
        /// Smoothing of live data (settings page).
        /// </summary>
        public DataProcessingConfiguration DataProcessingConfiguration { get; } = new DataProcessingConfiguration();

        /// <summary>
        /// Protocols the user made, by id; kept with the configuration.
        /// </summary>
        public Dictionary<string, IProtocolPlan> CustomProtocolPlans { get; } = new Dictionary<string, IProtocolPlan>();

        /// <summary>
        /// Null when no custom protocol has this id.
        /// </summary>
        public IProtocolPlan FindCustomProtocolPlan(string id)
        {
            // The null check keeps TryGetValue from throwing ArgumentNullException for a null id.
            return id != null && CustomProtocolPlans.TryGetValue(id, out var plan) ? plan : null;
        }

        /// <summary>
        /// Adds the custom protocol or replaces the one with this id.
        /// </summary>
        public void UpdateCustomProtocolPlan(string id, IProtocolPlan plan)
        {
            // A null id throws ArgumentNullException from the dictionary; a null plan is stored
            // and later returned as null.
            CustomProtocolPlans[id] = plan;
        }

        public IProtocolPlan GetLastUsedProtocolPlan(ProtocolPlanType planType, Athlete user)
        {
            // Same key as AddLastUsedProtocolPlan, so a plan stored for one user is not returned
            // for another user or for no user.
            var planKey = planType.ToString();
            if (user != null)
                planKey = planKey + "-" + user.Identification;

            if (LastUsedProtocolPlans.TryGetValue(planKey, out var plan))
            {
                // A stored plan whose own Type differs from the requested type is ignored and null
                // is returned, so an entry under a key never stands in for another plan type.
                if (plan.Type == planType)
                    return plan;
            }

            return null;
        }


        public MeasurementUnit GetDisplayMeasurementUnitOrDefault(MeasurementType type, MeasurementUnit defaultValue)
        {
            // The default is returned but not stored, so each later call still falls back to
            // whatever default it passes.
            if (DisplayMeasurementUnits.TryGetValue(type, out MeasurementUnit value))
                return value;

            return defaultValue;
        }

        public void SetDisplayMeasurementUnit(MeasurementType type, MeasurementUnit value)
        {
            // The unit is stored before the event goes out, so receivers that read this
            // configuration already see the new unit; the event is sent even when the unit did not
            // change.
            DisplayMeasurementUnits[type] = value;
            // let everyone know
            var message = new DisplayMeasurementUnitChangedEvent();
            MessageHelper.Send(message);
        }

        private void InitDataboard()
        {
            // Runs only while no boards exist. Each Size is width by height in grid cells and each
            // Location the top-left cell, set after AddTile hands back the created tile. Every row
            // fills four cells: the Respiratory board has two 2-wide tiles at x 0 and 2 in row 0,
            // one 4-wide tile in row 1 and two 2-wide tiles in row 2.
            if (DataboardCollection?.Count == 0)
            {
                DataboardTile tile = null;
                Databoard breathBoard = new Databoard();
                breathBoard.Name = "Respiratory";
                DataboardTileSettings settings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.Ventilation);
                breathBoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 0);
                settings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.RespiratoryFrequency);
                breathBoard.AddTile(settings, out tile);
                tile.Location = new Point(2, 0);
                settings = new DataboardTileSettings(new Size(4, 1), DataboardTileType.Label, MeasurementType.TidalVolume);
                breathBoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 1);
                settings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.Elapsed);
                breathBoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 2);
                settings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.FractionOfExpiredOxygen);
                breathBoard.AddTile(settings, out tile);
                tile.Location = new Point(2, 2);
                DataboardCollection.Add(breathBoard);

                // The VO2 board puts 4-wide plots in rows 0 and 2 and two 2-wide labels side by
                // side in row 1.
                Databoard gasBoard = new Databoard();
                gasBoard.Name = "VO2";
                settings = new DataboardTileSettings(new Size(4, 1), DataboardTileType.Plot, MeasurementType.Elapsed);
                gasBoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 0);
                settings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.OxygenConsumptionByWeight);
                gasBoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 1);
                settings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.FractionOfExpiredOxygen);
                gasBoard.AddTile(settings, out tile);
                tile.Location = new Point(2, 1);
                settings = new DataboardTileSettings(new Size(4, 1), DataboardTileType.Plot, MeasurementType.OxygenConsumption);
                gasBoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 2);
                DataboardCollection.Add(gasBoard);
            }
        }



        /// <summary>
        /// Concurrent set of preferred device ids; only the keys are read.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _concurrentPreferredDevices;
    }

    /// <summary>
    /// Live data smoothing switch kept with the configuration.
    /// </summary>
    public class DataProcessingConfiguration
    {
        /// <summary>
        /// Smoothing starts switched on for a new configuration.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
