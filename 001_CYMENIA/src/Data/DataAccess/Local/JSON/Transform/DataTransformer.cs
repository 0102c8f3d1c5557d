/*
 * Converts between the app's domain models and the DTOs stored as local JSON, in both directions,
 * for the configuration, protocol plans and state, measurements, device errors and sessions. Each
 * conversion is a static Transform overload, and the compiler picks it by argument type, so a call
 * such as Transform(x) inside a lambda goes to the overload matching that element's type. Nested
 * data is handled by recursion: a session uses its meta, system, device, plan and data overloads,
 * and a plan uses its phase, setting and meta-field overloads. Collections go through
 * TransformEnumerable and optional values through OrEmpty, both from BaseDataTransform.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data.DataAccess.Local.JSON.DTO;
using CYMENIA.Data.DataAccess.Local.JSON.DTO.Protocols;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.Data.SessionMarks;
using CYMENIA.IO.Devices;

namespace CYMENIA.Data.DataAccess.Local.JSON.Transform
{
    /// <summary>
    /// Holds only static members; the private constructor below stops instances from being created.
    /// </summary>
    public class DataTransformer : BaseDataTransform
    {
        #region Data to DataDTO methods

        /// <summary>
        /// Builds the JSON DTO from the configuration. A null LastUsedProtocolPlans or
        /// MarksConfiguration gives an empty dictionary or an empty marks DTO instead of null.
        /// CustomProtocolPlans and DataProcessingConfiguration are read with no null check, so both
        /// must be non-null when this runs.
        /// </summary>
        public static ConfigurationDTO Transform(Configuration data)
        {
            var protocolPlanDTOs = new Dictionary<string, ProtocolPlanDTO>();
            if (data.LastUsedProtocolPlans != null)
            {
                // Dictionary.Add throws ArgumentException if the same key appears twice, so the
                // keys read here must be distinct.
                foreach (var kvp in data.LastUsedProtocolPlans)
                {
                    protocolPlanDTOs.Add(kvp.Key, Transform(kvp.Value));
                }
            }

            var item = new SessionMarksConfigurationDTO();
            if (data.MarksConfiguration != null)
            {
                // Only Type and Label are copied for each mark, in the same order as the source
                // items.
                foreach (var mark in data.MarksConfiguration.Items)
                {
                    item.Items.Add(new SessionMarksItemConfigurationDTO()
                    {
                        Type = mark.Type,
                        Label = mark.Label,
                    });
                }
            }

            // Several DTO names differ from the model's. SmoothLiveData holds
            // DataProcessingConfiguration.Enabled, and the reverse Transform writes it back after
            // the constructor runs.
            return new ConfigurationDTO()
            {
                DataboardCollection = OrEmpty(data.DataboardCollection),
                PreferredDevices = OrEmpty(data.PreferredDevices),
                ShowStartupPages = data.ShowStartupPages,
                CurrentOrganizationIdentification = data.CurrentOrganizationIdentification,
                CurrentUserIdentification = data.CurrentUserIdentification,
                ShowDeviceErrorLevel = data.ShowDeviceErrorLevel,
                VenturiSize = data.VenturiSize,
                VolumeCorrectionMode = data.VolumeCorrectionMode,
                MaskSize = data.MaskSize,
                AutoRecalibrationMode = data.AutoRecalibrationMode,
                IdleTimeoutMode = data.IdleTimeoutMode,
                ShowShareOptionsPrompt = data.ShowShareOptionsPrompt,
                AverageDataIntervalSeconds = data.AverageDataIntervalSeconds,
                PrintPageSize = data.PrintPageSize,
                EmailReportStyle = data.EmailReportStyle,
                TableFormat = data.TableFormat,
                DisabledDeviceTypes = OrEmpty(data.DisabledDeviceTypes),
                AutoPauseSessionMode = data.AutoPauseSessionMode,
                ProtocolStepChangedNotificationMode = data.ProtocolStepChangedNotificationMode,
                DisplayMeasurementUnits = OrEmpty(data.DisplayMeasurementUnits),
                LastUsedProtocolPlans = protocolPlanDTOs,
                DisableAnalytics = data.DisableAnalytics,
                SmoothLiveData = data.DataProcessingConfiguration.Enabled,
                CustomProtocolPlans = data.CustomProtocolPlans.ToDictionary(x => x.Key, x => Transform(x.Value)),
                InProgressSessionIdentifiers = OrEmpty(data.InProgressSessionIdentifiers),
                DataSyncMode = data.DataSyncMode,
                LastSyncTime = data.LastSyncTime,
                CurrentCloudUserIdentification = data.CurrentCloudUserIdentification,
                CurrentCloudUserName = data.CurrentCloudUserName,
                JsonMigrationComplete = data.JsonMigrationComplete,
                LocalMigrationComplete = data.LocalMigrationComplete,
                ReportingMode = data.ReportingMode,
                SendMemfaultData = data.SendMemfaultData,
                ReportLanguage = data.ReportLanguage,
                AccessToken = data.AccessToken,
                RefreshToken = data.RefreshToken,
                AccessTokenExpiration = data.AccessTokenExpiration,
                SimulateBluetoothEnabled = data.SimulateBluetoothEnabled,
                SimulateDevicesEnabled = data.SimulateDevicesEnabled,
                MarksConfiguration = item,
            };
        }

        #endregion

        #region DataDTO to Data methods

        /// <summary>
        /// Rebuilds the configuration from its DTO. Missing plan and mark collections become empty
        /// ones, so the Configuration never receives null for them.
        /// </summary>
        public static Configuration Transform(ConfigurationDTO dto)
        {
            var protocolPlans = new Dictionary<string, IProtocolPlan>();
            if (dto.LastUsedProtocolPlans != null)
            {
                foreach (var kvp in dto.LastUsedProtocolPlans)
                {
                    protocolPlans.Add(kvp.Key, Transform(kvp.Value));
                }
            }

            var item = new SessionMarksConfiguration();
            if (dto.MarksConfiguration != null)
            {
                foreach (var mark in dto.MarksConfiguration.Items)
                {
                    item.Items.Add(new SessionMarksItemConfiguration(mark.Type, mark.Label));
                }
            }

            // Arguments are positional and their order differs from the DTO's property order; for
            // example, protocolPlans comes before DisplayMeasurementUnits and DisabledDeviceTypes.
            // Swapping two arguments of the same type would still compile and assign values to the
            // wrong settings.
            var configuration = new Configuration(
                OrEmpty(dto.DataboardCollection),
                OrEmpty(dto.PreferredDevices),
                dto.ShowStartupPages,
                dto.CurrentOrganizationIdentification,
                dto.CurrentUserIdentification,
                dto.ShowDeviceErrorLevel,
                dto.VenturiSize,
                dto.VolumeCorrectionMode,
                dto.MaskSize,
                dto.AutoRecalibrationMode,
                dto.IdleTimeoutMode,
                dto.ShowShareOptionsPrompt,
                dto.AverageDataIntervalSeconds,
                dto.PrintPageSize,
                dto.EmailReportStyle,
                dto.TableFormat,
                dto.AutoPauseSessionMode,
                dto.ProtocolStepChangedNotificationMode,
                protocolPlans,
                OrEmpty(dto.DisplayMeasurementUnits),
                OrEmpty(dto.DisabledDeviceTypes),
                OrEmpty(dto.InProgressSessionIdentifiers),
                dto.DataSyncMode,
                dto.LastSyncTime,
                dto.CurrentCloudUserIdentification,
                dto.CurrentCloudUserName,
                dto.AccessToken,
                dto.RefreshToken,
                dto.AccessTokenExpiration,
                dto.JsonMigrationComplete,
                dto.SimulateBluetoothEnabled,
                dto.SimulateDevicesEnabled,
                item)
            {
                LocalMigrationComplete = dto.LocalMigrationComplete,
                ReportingMode = dto.ReportingMode,
                SendMemfaultData = dto.SendMemfaultData,
                ReportLanguage = dto.ReportLanguage,
                DisableAnalytics = dto.DisableAnalytics,
            };
            // Set after construction because this value lives on a nested object that the
            // Configuration already holds.
            configuration.DataProcessingConfiguration.Enabled = dto.SmoothLiveData;
            // Custom plans are added to the configuration's own collection. A null DTO dictionary
            // adds none, and a repeated key makes Add throw.
            if (dto.CustomProtocolPlans != null)
            {
                foreach (var kvp in dto.CustomProtocolPlans)
                {
                    configuration.CustomProtocolPlans.Add(kvp.Key, Transform(kvp.Value));
                }
            }
            return configuration;
        }

        #endregion

        private DataTransformer()
        {
        }

        #region ProtocolState transformers

        /// <summary>
        /// Maps the stored step state back to the model. A null DTO gives a default
        /// ProtocolStateData, so a session saved without state still loads.
        /// </summary>
        public static ProtocolStateData Transform(ProtocolStateDataDTO dto)
        {
            if (dto == null)
            {
                return new ProtocolStateData();
            }

            return new ProtocolStateData(
                dto.ProtocolPhaseId,
                dto.ProtocolPhaseType,
                dto.CurrentStepType,
                dto.CurrentStepStartTime,
                dto.CurrentStepElapsedTime,
                dto.CurrentStepDurationTime,
                dto.CurrentStepValue,
                dto.CurrentStepCount);
        }

        #endregion

        #region ProtocolPlan transformers

        /// <summary>
        /// Phases and MetaFields are converted one element at a time by the phase and meta-field
        /// overloads below, and the result keeps their order.
        /// </summary>
        public static IProtocolPlan Transform(ProtocolPlanDTO dto)
        {
            if (dto == null)
            {
                // A null DTO yields an empty None plan with Wattage intensity, so callers
                // never receive null.
                return new DefaultProtocolPlan(
                    ProtocolPlanType.None,
                    ProtocolPlanSubType.None,
                    ProtocolIntensityType.Wattage,
                    new List<IProtocolPhase>(),
                    new List<IProtocolMetaField>());
            }

            return new DefaultProtocolPlan(
                dto.Type,
                dto.SubType,
                dto.IntensityType,
                TransformEnumerable(dto.Phases, x => Transform(x)),
                TransformEnumerable(dto.MetaFields, x => Transform(x)));
        }

        /// <summary>
        /// Reads dto without a null check, so each phase passed here must be non-null. Settings are
        /// converted by the setting overload.
        /// </summary>
        public static IProtocolPhase Transform(ProtocolPhaseDTO dto)
        {
            return new DefaultProtocolPhase(
                dto.Id,
                dto.PhaseType,
                TransformEnumerable(dto.Settings, x => Transform(x)),
                dto.CanSkip,
                dto.CanSkipStep);
        }

        public static IProtocolSetting Transform(ProtocolSettingDTO dto)
        {
            return new DefaultProtocolSetting(dto.Type, dto.Value);
        }

        /// <summary>
        /// The meta field is rebuilt with a null third argument, and Value is passed as stored,
        /// with none of the serialization applied on write.
        /// </summary>
        public static IProtocolMetaField Transform(ProtocolMetaFieldDTO dto)
        {
            return new DefaultProtocolMetaField(dto.Type, dto.Value, null);
        }

        /// <summary>
        /// Reverse of the state overload above. The model's CurrentPhaseId and CurrentPhaseType are
        /// stored as ProtocolPhaseId and ProtocolPhaseType. A null state gives a default DTO
        /// instead of null.
        /// </summary>
        public static ProtocolStateDataDTO Transform(ProtocolStateData data)
        {
            if (data == null)
            {
                return new ProtocolStateDataDTO();
            }

            return new ProtocolStateDataDTO()
            {
                ProtocolPhaseId = data.CurrentPhaseId,
                ProtocolPhaseType = data.CurrentPhaseType,
                CurrentStepType = data.CurrentStepType,
                CurrentStepStartTime = data.CurrentStepStartTime,
                CurrentStepElapsedTime = data.CurrentStepElapsedTime,
                CurrentStepDurationTime = data.CurrentStepDurationTime,
                CurrentStepValue = data.CurrentStepValue,
                CurrentStepCount = data.CurrentStepCount,
            };
        }

        public static ProtocolPlanDTO Transform(IProtocolPlan data)
        {
            if (data == null)
            {
                // A null plan is stored with only Type set to None. IntensityType keeps the
                // DTO's default value, and Phases and MetaFields stay unset.
                return new ProtocolPlanDTO()
                {
                    Type = ProtocolPlanType.None,
                };
            }

            // All five plan values are copied, so a plan written here and read back by the
            // DTO-to-plan overload keeps its type, subtype, intensity, phases and meta fields.
            return new ProtocolPlanDTO()
            {
                Type = data.Type,
                SubType = data.SubType,
                IntensityType = data.IntensityType,
                Phases = TransformEnumerable(data.Phases, x => Transform(x)),
                MetaFields = TransformEnumerable(data.MetaFields, x => Transform(x)),
            };
        }

        public static ProtocolPhaseDTO Transform(IProtocolPhase data)
        {
            return new ProtocolPhaseDTO()
            {
                Id = data.Id,
                PhaseType = data.PhaseType,
                Settings = TransformEnumerable(data.Settings, x => Transform(x)),
                CanSkip = data.CanSkip,
                CanSkipStep = data.CanSkipStep,
            };
        }

        /// <summary>
        /// Value is converted by ProtocolMetaFieldTypeHelper.SerializedValueType according to the
        /// field's Type, while the read overload takes Value back as stored.
        /// </summary>
        public static ProtocolMetaFieldDTO Transform(IProtocolMetaField data)
        {
            return new ProtocolMetaFieldDTO()
            {
                Type = data.Type,
                Value = ProtocolMetaFieldTypeHelper.SerializedValueType(data.Type, data.Value),
            };
        }

        public static ProtocolSettingDTO Transform(IProtocolSetting data)
        {
            return new ProtocolSettingDTO()
            {
                Type = data.Type,
                Value = data.Value,
            };
        }

        #endregion

        #region MeasurementData transformers

        /// <summary>
        /// Units are not read from the DTO. They come from MeasurementType.DefaultUnits(), so after
        /// a round trip a measurement always carries its type's default units.
        /// </summary>
        public static MeasurementData Transform(MeasurementDataDTO dto)
        {
            var dataPoints = TransformEnumerable(dto.DataPoints, x => Transform(x));

            return new MeasurementData(
                dto.MeasurementChannel,
                dto.MeasurementType,
                dto.MeasurementType.DefaultUnits(),
                dataPoints,
                OrEmpty(dto.DeviceIdentifiers));
        }

        /// <summary>
        /// Every point read from JSON gets true as its third constructor argument.
        /// </summary>
        public static MeasurementDataPoint Transform(MeasurementDataPointDTO dto)
        {
            return new MeasurementDataPoint(dto.Time, dto.Value, true);
        }

        /// <summary>
        /// Copies the phase, step and timing values one to one; ExpectedDuration is passed through
        /// unchanged.
        /// </summary>
        public static ProtocolDataPoint Transform(ProtocolDataPointDTO dto)
        {
            return new ProtocolDataPoint(
                dto.PhaseId,
                dto.PhaseType,
                dto.Time,
                dto.Value,
                dto.StepNumber,
                dto.StepType,
                dto.ExpectedDuration);
        }
        #endregion

        #region DeviceError transformers
        /// <summary>
        /// Copies the error code, device name, both time values and the count as stored.
        /// </summary>
        public static DeviceError Transform(DeviceErrorDTO dto)
        {
            return new DeviceError(
                dto.ErrorCode,
                dto.DeviceName,
                dto.TimeStamp,
                dto.Time,
                dto.Count);
        }
        #endregion

        #region SessionModel transformers

        /// <summary>
        /// Builds session meta from the stored DTO. The sync values are fixed (false, an empty
        /// string and SyncEntityVersion.ZERO) rather than read. The time zone comes from the
        /// machine running this code when it loads the data, and BaseUtcOffset leaves out daylight
        /// saving. The state depends only on EndTime: a session with an end time loads as Complete,
        /// one without loads as Ready.
        /// </summary>
        public static SessionMeta Transform(SessionMetaDTO metaDTO)
        {
            return new SessionMeta(
                false, 
                string.Empty, 
                metaDTO.Identification, 
                SyncEntityVersion.ZERO,
                TransformUserAsSessionAthlete(metaDTO.UserForSession),
                metaDTO.StartTime,
                metaDTO.EndTime,
                TimeZoneInfo.Local.StandardName,
                TimeZoneInfo.Local.BaseUtcOffset,
                OrEmpty(metaDTO.Name),
                OrEmpty(metaDTO.Notes),
                metaDTO.EndTime.HasValue ? SessionState.Complete : SessionState.Ready,
                Transform(metaDTO.ProtocolPlan),
                Transform(metaDTO.SystemMeta),
                TransformEnumerable(metaDTO.Devices, x => Transform(x)),
                metaDTO.PeldeTixVenturiSize,
                metaDTO.VO2VolumeCorrectionMode,
                metaDTO.PeldeTixMaskSize);
        }

        /// <summary>
        /// A null user gives a default Athlete. Otherwise the sync values are fixed as in the
        /// session meta, and the last argument is an empty string.
        /// </summary>
        public static Athlete Transform(UserDTO dto)
        {
            if (dto == null)
            {
                return new Athlete();
            }

            return new Athlete(
                false,
                string.Empty,
                dto.Identification,
                SyncEntityVersion.ZERO,
                dto.Name,
                dto.BirthDate,
                dto.Height,
                dto.HeightUnit,
                dto.Weight,
                dto.WeightUnit,
                dto.Sex,
                string.Empty);
        }

        /// <summary>
        /// An athlete snapshot is built for the session. A null user gives an empty id, zero weight
        /// and height, and kilogram and centimetre units.
        /// </summary>
        public static SessionAthlete TransformUserAsSessionAthlete(UserDTO dto)
        {
            if (dto == null)
            {
                return new SessionAthlete(
                    string.Empty,
                    0f,
                    WeightUnit.Kilogram,
                    0,
                    HeightUnit.Centimeter);
            }

            return new SessionAthlete(
                dto.Identification,
                dto.Weight,
                dto.WeightUnit,
                dto.Height,
                dto.HeightUnit);
        }

        /// <summary>
        /// A missing system record gives five empty strings, and each field of a present record
        /// goes through OrEmpty, so callers get strings in the same shape either way.
        /// </summary>
        public static SystemMeta Transform(SystemMetaDTO dto)
        {
            if (dto == null)
            {
                return new SystemMeta(
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty);
            }

            return new SystemMeta(
                OrEmpty(dto.AppVersion),
                OrEmpty(dto.Name),
                OrEmpty(dto.Model),
                OrEmpty(dto.Platform),
                OrEmpty(dto.PlatformVersion));
        }

        /// <summary>
        /// Same pattern as the system meta, with seven strings for the device's identity and
        /// description.
        /// </summary>
        public static DeviceMeta Transform(DeviceMetaDTO dto)
        {
            if (dto == null)
            {
                return new DeviceMeta(
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty);
            }

            return new DeviceMeta(
                OrEmpty(dto.UniqueIdentifier),
                OrEmpty(dto.DisplayName),
                OrEmpty(dto.SystemID),
                OrEmpty(dto.ModelNumber),
                OrEmpty(dto.SerialNumber),
                OrEmpty(dto.ManufacturerName),
                OrEmpty(dto.UserDescription));
        }

        /// <summary>
        /// Joins a session's meta and data DTOs into one model. The protocol state comes from the
        /// meta DTO, not the data DTO. Both DTOs are dereferenced without null checks, so both must
        /// be non-null.
        /// </summary>
        public static SessionModel Transform(SessionMetaDTO metaDTO, SessionDataDTO dataDTO)
        {
            var sessionMeta = Transform(metaDTO);
            var protocolState = Transform(metaDTO.ProtocolData);

            var deviceErrors = TransformEnumerable(dataDTO.DeviceErrors, x => Transform(x));
            var measurements = TransformEnumerable(dataDTO.Measurements, x => Transform(x));
            // These are protocol data points, sent to the ProtocolDataPoint overload by element
            // type; they are a different thing from the ProtocolData state read from the meta DTO
            // above.
            var protocolData = TransformEnumerable(dataDTO.ProtocolData, x => Transform(x));

            // The device errors are not passed to SessionData themselves. Each one becomes a
            // DeviceError log item in the same order, carrying its Time, ErrorCode and DeviceName,
            // so its Count and TimeStamp are not kept in the log item.
            var sessionLogItems = new List<SessionLogItem>();
            foreach (var deviceError in deviceErrors)
            {
                sessionLogItems.Add(
                    new SessionLogItem(deviceError.Time, MeasurementRecordType.DeviceError, deviceError.ErrorCode, deviceError.DeviceName));
            }

            // The user id uses the null-conditional operator, so a session with no user gets an
            // empty string instead of throwing. The sync values are fixed as in the meta.
            var sessionData = new SessionData(
                false,
                string.Empty,
                metaDTO.UserForSession?.Identification ?? string.Empty,
                metaDTO.Identification,
                SyncEntityVersion.ZERO,
                measurements,
                sessionLogItems,
                protocolData,
                protocolState,
                metaDTO.ElapsedTime);

            return new SessionModel(sessionMeta, sessionData);
        }

        #endregion
    }
}
