/*
 * Converts local sync entities (organizations, athletes, session metadata, session data and
 * protocol plans) into the remote API's DTOs and back, through static Transform overloads that
 * each map one type and call one another for nested parts. Outbound methods take nullable sync
 * handles, parse each handle's Id string as a long remote id, and copy the version timestamp only
 * from the entity's own handle. Inbound methods take an optional existing entity and keep its
 * identification, version and primary sync handle; without one they mint a fresh GUID id with a
 * zero version. Time spans cross the boundary as whole milliseconds, and the class holds no state
 * of its own.
 */
using System;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.Util;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.Transform
{
    internal class DataTransformer : BaseDataTransform
    {
        /// <summary>
        /// The private constructor stops instances being created outside the class, so every member
        /// is reached statically.
        /// </summary>
        private DataTransformer()
        { }

        // Organizations

        public static OrganizationDTO Transform(Organization value, SyncEntityHandle? handle)
        {
            var dto = new OrganizationDTO
            {
                Deleted = value.Deleted,
                Name = value.Name,
                ReplaceReportImage = value.ReplaceReportImage,
            };

            // A missing handle, or one whose Id does not parse as a long (for example "abc"),
            // leaves OrganizationId and VersionTimeStamp at their defaults.
            long parsedId = 0L;
            if (handle.HasValue)
            {
                if (long.TryParse(handle.Value.Id, out parsedId))
                {
                    dto.OrganizationId = parsedId;
                    // The version timestamp is copied only together with a parsed id, so a DTO
                    // never carries a version without its remote id.
                    dto.VersionTimeStamp = handle.Value.Version.vts;
                }
            }

            return dto;
        }

        /// <summary>
        /// Rebuilds the local organization from the server copy; passing the existing local object
        /// keeps its identity and version instead of creating a new entity.
        /// </summary>
        public static Organization Transform(OrganizationDTO value, Organization existing = null)
        {
            // ToString("n") gives the GUID as 32 hex digits without hyphens, the same id format
            // used by every inbound overload here.
            var result = new Organization(
                value.Deleted,
                (existing != null) ? existing.Identification : Guid.NewGuid().ToString("n"),
                (existing != null) ? existing.Version : SyncEntityVersion.ZERO,
                value.Name,
                value.PrimaryImage,
                value.ReplaceReportImage);
            if (existing != null)
            {
                // The constructor takes no sync handle, so it is copied afterwards; without this
                // the rebuilt entity would lose its primary handle.
                result.SyncHandlePrimary = existing.SyncHandlePrimary;
            }

            return result;
        }

        // Athletes

        public static AthleteDTO Transform(Athlete value, SyncEntityHandle? handle, SyncEntityHandle? organizationHandle)
        {
            // Both ids start explicitly at 0, so an absent or non-numeric handle sends 0 rather
            // than a stale value; BirthDate.Date drops the time of day, e.g. 1990-05-04 13:20
            // becomes 1990-05-04 00:00.
            var dto = new AthleteDTO
            {
                OrganizationId = 0L,
                AthleteId = 0L,
                Deleted = value.Deleted,
                Name = OrEmpty(value.Name),
                Sex = value.Sex,
                BirthDate = value.BirthDate.Date,
                Weight = value.Weight,
                WeightUnit = value.WeightUnit,
                Height = value.Height,
                HeightUnit = value.HeightUnit,
                Notes = OrEmpty(value.Notes)
            };

            long parsedId = 0L;
            if (handle.HasValue)
            {
                if (long.TryParse(handle.Value.Id, out parsedId))
                {
                    dto.AthleteId = parsedId;
                    dto.VersionTimeStamp = handle.Value.Version.vts;
                }
            }

            parsedId = 0L;
            // The organization handle contributes only its id; the version timestamp comes solely
            // from the athlete's own handle.
            if (organizationHandle.HasValue)
            {
                if (long.TryParse(organizationHandle.Value.Id, out parsedId))
                {
                    dto.OrganizationId = parsedId;
                }
            }

            return dto;
        }

        /// <summary>
        /// organization is dereferenced for its Identification, so it must not be null; the athlete
        /// is linked to it by local id, not by the DTO's numeric OrganizationId.
        /// </summary>
        public static Athlete Transform(AthleteDTO dto, Organization organization, Athlete existing = null)
        {
            // The Athlete constructor takes an int height, so the DTO height is narrowed by the
            // cast; BirthDate is again reduced to its date part.
            var result = new Athlete(
                dto.Deleted,
                organization.Identification,
                (existing != null) ? existing.Identification : Guid.NewGuid().ToString("n"),
                (existing != null) ? existing.Version : SyncEntityVersion.ZERO,
                OrEmpty(dto.Name),
                dto.BirthDate.Date,
                (int)dto.Height,
                dto.HeightUnit,
                dto.Weight,
                dto.WeightUnit,
                dto.Sex,
                OrEmpty(dto.Notes));
            if (existing != null)
            {
                result.SyncHandlePrimary = existing.SyncHandlePrimary;
            }

            return result;
        }

        // Athlete Session

        public static AthleteSessionDTO Transform(SessionMeta value, SyncEntityHandle? handle, SyncEntityHandle? athleteHandle, SyncEntityHandle? organizationHandle)
        {
            // Start and end times are converted to UTC before sending, with null kept as null;
            // PlanType falls back to 0 when the session has no protocol plan, and the plan itself
            // maps to null in that case.
            var dto = new AthleteSessionDTO
            {
                Deleted = value.Deleted,
                Name = OrEmpty(value.Name),
                StartTime = value.StartTime.HasValue
                    ? (DateTimeOffset?)value.StartTime.Value.ToUniversalTime() : null,
                EndTime =  value.EndTime.HasValue 
                    ? (DateTimeOffset?)value.EndTime.Value.ToUniversalTime() : null,
                TimeZoneName = value.TimeZoneName,
                TimeZoneOffset = value.TimeZoneOffset,
                State = value.State,
                AthleteWeight = value.AthleteForSession.Weight,
                AthleteWeightUnit = value.AthleteForSession.WeightUnit,
                AthleteHeight = value.AthleteForSession.Height,
                AthleteHeightUnit = value.AthleteForSession.HeightUnit,
                SystemAppVersion = OrEmpty(value.SystemMeta.AppVersion),
                SystemName = OrEmpty(value.SystemMeta.Name),
                SystemModel = OrEmpty(value.SystemMeta.Model),
                SystemPlatform = OrEmpty(value.SystemMeta.Platform),
                SystemPlatformVersion = OrEmpty(value.SystemMeta.PlatformVersion),
                Devices = TransformEnumerable(value.Devices, x => Transform(x)),
                PlanType = value.HasProtocolPlan ? value.ProtocolPlan.Type : 0,
                ProtocolPlan = Transform(value.ProtocolPlan),
                Notes = OrEmpty(value.Notes),
                VO2VenturiSize = value.VO2VenturiSize,
                VO2VolumeCorrectionMode = value.VO2VolumeCorrectionMode,
                VO2MaskSize = value.VO2MaskSize,
            };

            // Session, athlete and organization ids are resolved independently; each one that
            // fails to parse stays at its default while the others are still filled.
            long parsedId = 0L;
            if (handle.HasValue)
            {
                if (long.TryParse(handle.Value.Id, out parsedId))
                {
                    dto.SessionId = parsedId;
                    dto.VersionTimeStamp = handle.Value.Version.vts;
                }
            }

            parsedId = 0L;
            if (athleteHandle.HasValue)
            {
                if (long.TryParse(athleteHandle.Value.Id, out parsedId))
                {
                    dto.AthleteId = parsedId;
                }
            }

            parsedId = 0L;
            if (organizationHandle.HasValue)
            {
                if (long.TryParse(organizationHandle.Value.Id, out parsedId))
                {
                    dto.OrganizationId = parsedId;
                }
            }

            return dto;
        }

        /// <summary>
        /// organizationId and athleteId are local string ids supplied by the caller; the DTO's
        /// numeric AthleteId and OrganizationId are not read here.
        /// </summary>
        public static SessionMeta Transform(AthleteSessionDTO dto, string organizationId, string athleteId, SessionMeta existing = null)
        {
            // The session keeps its own snapshot of the athlete's weight and height as recorded
            // with the session, tied to athleteId, with the height narrowed to int.
            var athleteForSession = new SessionAthlete(athleteId, dto.AthleteWeight, dto.AthleteWeightUnit, (int)dto.AthleteHeight, dto.AthleteHeightUnit);
            var systemMeta = new SystemMeta(OrEmpty(dto.SystemAppVersion), OrEmpty(dto.SystemName), OrEmpty(dto.SystemModel), OrEmpty(dto.SystemPlatform), OrEmpty(dto.SystemPlatformVersion));
            IProtocolPlan protocolPlan = null;
            // A session sent without a protocol plan keeps a null plan locally.
            if (dto.ProtocolPlan != null)
            {
                protocolPlan = Transform(dto.ProtocolPlan);
            }

            // UtcDateTime turns the received offsets back into UTC DateTime values, mirroring the
            // ToUniversalTime conversion on the way out.
            var result = new SessionMeta(
                    dto.Deleted,
                    organizationId,
                    (existing != null) ? existing.Identification : Guid.NewGuid().ToString("n"),
                    (existing != null) ? existing.Version : SyncEntityVersion.ZERO,
                    athleteForSession,
                    dto.StartTime.HasValue ? (DateTime?)dto.StartTime.Value.UtcDateTime : null,
                    dto.EndTime.HasValue ? (DateTime?)dto.EndTime.Value.UtcDateTime : null,
                    dto.TimeZoneName,
                    dto.TimeZoneOffset,
                    OrEmpty(dto.Name),
                    OrEmpty(dto.Notes),
                    dto.State,
                    protocolPlan,
                    systemMeta,
                    TransformEnumerable(dto.Devices, x => Transform(x)),
                    dto.VO2VenturiSize,
                    dto.VO2VolumeCorrectionMode,
                    dto.VO2MaskSize);
            if (existing != null)
            {
                result.SyncHandlePrimary = existing.SyncHandlePrimary;
            }

            return result;
        }

        /// <summary>
        /// Maps each device field to its local counterpart; the constructor's argument order
        /// (identifier, display name, system id, model, serial, manufacturer, description) must
        /// match DeviceMeta's.
        /// </summary>
        public static DeviceMeta Transform(AthleteSessionDeviceDTO value)
        {
            return new DeviceMeta(OrEmpty(value.Identifier), OrEmpty(value.DisplayName), OrEmpty(value.SystemID), OrEmpty(value.ModelNumber), OrEmpty(value.SerialNumber), OrEmpty(value.ManufacturerName), OrEmpty(value.UserDescription));
        }

        /// <summary>
        /// Mirror of the inbound device mapping, so a device that makes a round trip keeps all
        /// seven fields.
        /// </summary>
        public static AthleteSessionDeviceDTO Transform(DeviceMeta value)
        {
            return new AthleteSessionDeviceDTO
            {
                Identifier = OrEmpty(value.Identifier),
                ManufacturerName = OrEmpty(value.ManufacturerName),
                DisplayName = OrEmpty(value.DisplayName),
                ModelNumber = OrEmpty(value.ModelNumber),
                SerialNumber = OrEmpty(value.SerialNumber),
                SystemID = OrEmpty(value.SystemID),
                UserDescription = OrEmpty(value.UserDescription),
            };
        }

        // Athlete Session Data

        public static bool IsIgnoredForSerialization(MeasurementType type)
        {
            // IsIgnoredForSerialization is the one place that decides which measurement types
            // stay local; the derived gas types it once kept back are no MeasurementType now.
            return false;
        }

        /// <summary>
        /// The entity's own handle, the session handle, the athlete handle and the organization
        /// handle are applied in that order, each only when its Id parses as a long.
        /// </summary>
        public static AthleteSessionDataDTO Transform(SessionData value, SyncEntityHandle? handle, SyncEntityHandle? organizationHandle, SyncEntityHandle? sessionHandle, SyncEntityHandle? athleteHandle)
        {
            // Empty measurement series are dropped before sending; since IsIgnoredForSerialization
            // returns false for every type, the Count check is the only filter in effect.
            var measurementData = value.GetMeasurements().Where(x => (x.Count > 0) && (!IsIgnoredForSerialization(x.MeasurementType))).ToList();
            // The cast to ulong truncates fractional milliseconds, e.g. an elapsed time of 1234.9
            // ms is sent as 1234.
            var dto = new AthleteSessionDataDTO
            {
                ElapsedTimeMilliseconds = (ulong)value.ElapsedTime.TotalMilliseconds,
                Deleted = value.Deleted,
                Data = TransformEnumerable(measurementData, x => Transform(x)),
                LogData = TransformEnumerable(value.LogData, x => Transform(x)),
                ProtocolData = TransformEnumerable(value.ProtocolData, x => Transform(x)),
                ProtocolStateData = Transform(value.ProtocolStateData),
            };

            // The data record's own handle fills SessionId and supplies the version timestamp.
            long parsedId = 0L;
            if (handle.HasValue)
            {
                if (long.TryParse(handle.Value.Id, out parsedId))
                {
                    dto.SessionId = parsedId;
                    dto.VersionTimeStamp = handle.Value.Version.vts;
                }
            }

            parsedId = 0L;
            // When the session handle also parses, its id replaces the SessionId set from the data
            // handle, while VersionTimeStamp stays as set above.
            if (sessionHandle.HasValue)
            {
                if (long.TryParse(sessionHandle.Value.Id, out parsedId))
                {
                    dto.SessionId = parsedId;
                }
            }

            parsedId = 0L;
            if (athleteHandle.HasValue)
            {
                if (long.TryParse(athleteHandle.Value.Id, out parsedId))
                {
                    dto.AthleteId = parsedId;
                }
            }

            parsedId = 0L;
            if (organizationHandle.HasValue)
            {
                if (long.TryParse(organizationHandle.Value.Id, out parsedId))
                {
                    dto.OrganizationId = parsedId;
                }
            }

            return dto;
        }

        /// <summary>
        /// Channel and type are sent as enum names, which the inbound overload parses back with
        /// fallbacks.
        /// </summary>
        public static MeasurementDataDTO Transform(MeasurementData value)
        {
            return new MeasurementDataDTO
            {
                Channel = value.MeasurementChannel.ToString(),
                Type = value.MeasurementType.ToString(),
                Points = TransformEnumerable(value.GetEnumerator().ToIEnumerable(), x => Transform(x)),
                DeviceIdentifiers = OrEmpty(value.DeviceIdentifiers).ToArray()
            };
        }

        /// <summary>
        /// Point times are truncated to whole milliseconds, e.g. 2500.6 ms goes out as 2500.
        /// </summary>
        public static MeasurementDataPointDTO Transform(MeasurementDataPoint value)
        {
            return new MeasurementDataPointDTO
            {
                Time = (ulong)value.Time.TotalMilliseconds,
                Value = value.Value
            };
        }

        /// <summary>
        /// Session data has no id of its own here: it takes the session's Identification,
        /// organization id and athlete id from sessionMeta, so sessionMeta and its
        /// AthleteForSession must not be null.
        /// </summary>
        public static SessionData Transform(AthleteSessionDataDTO dto, SessionMeta sessionMeta, SessionData existing = null)
        {
            var sessionId = sessionMeta.Identification;
            var measurementData = TransformEnumerable(dto.Data, x => Transform(x));
            var protocolData = TransformEnumerable(dto.ProtocolData, x => Transform(x));
            var protocolStateData = Transform(dto.ProtocolStateData);
            var logData = TransformEnumerable(dto.LogData, x => Transform(x));

            // Only the version and primary handle come from existing; identity always follows the
            // session passed in.
            var result = new SessionData(
                    dto.Deleted,
                    sessionMeta.OrganizationId,
                    sessionMeta.AthleteForSession.Identification,
                    sessionId,
                    (existing != null) ? existing.Version : SyncEntityVersion.ZERO,
                    measurementData,
                    logData,
                    protocolData,
                    protocolStateData,
                    TimeSpan.FromMilliseconds(dto.ElapsedTimeMilliseconds));
            if (existing != null)
            {
                result.SyncHandlePrimary = existing.SyncHandlePrimary;
            }

            return result;
        }

        public static MeasurementData Transform(MeasurementDataDTO dto)
        {
            // Channel and type travel as enum names; an unknown or misspelled name falls back to
            // Default and None instead of throwing.
            var channel = EnumUtil.Parse<MeasurementChannel>(dto.Channel, MeasurementChannel.Default);
            var type = EnumUtil.Parse<MeasurementType>(dto.Type, MeasurementType.None);
            // The DTO carries no unit, so each series is given its type's default unit; a type
            // that fell back to None gets whatever DefaultUnits returns for None.
            var unit = MeasurementTypeUnits.DefaultUnits(type);
            var points = TransformEnumerable(dto.Points, x => Transform(x));
            // Device identifiers are copied into a new array, so the result does not share the
            // DTO's collection.
            var deviceIdentifiers = OrEmpty(dto.DeviceIdentifiers).ToArray();
            return new MeasurementData(channel, type, unit, points, deviceIdentifiers);
        }

        public static MeasurementDataPoint Transform(MeasurementDataPointDTO dto)
        {
            // Conversion is a task for DataContext...
            return new MeasurementDataPoint(TimeSpan.FromMilliseconds(dto.Time), dto.Value, true);
        }

        /// <summary>
        /// Log times go out as truncated whole milliseconds; type, value and detail are copied
        /// unchanged.
        /// </summary>
        public static SessionLogItemDTO Transform(SessionLogItem value)
        {
            return new SessionLogItemDTO
            {
                Time = (ulong)value.Time.TotalMilliseconds,
                Type = value.Type,
                Value = value.Value,
                Detail = value.Detail,
            };
        }

        /// <summary>
        /// Rebuilds a log item from the millisecond offset, the inverse of the outbound mapping
        /// above.
        /// </summary>
        public static SessionLogItem Transform(SessionLogItemDTO value)
        {
            return new SessionLogItem(TimeSpan.FromMilliseconds(value.Time), value.Type, value.Value, value.Detail);
        }

        // Protocol Plans

        public static ProtocolPlanDTO Transform(IProtocolPlan value)
        {
            // A session without a plan yields a null DTO, which the inbound overload turns back
            // into a null plan.
            if (value == null)
            {
                return null;
            }

            return new ProtocolPlanDTO
            {
                Type = value.Type,
                SubType = value.SubType,
                IntensityType = value.IntensityType,
                Phases = TransformEnumerable(value.Phases, x => Transform(x)),
                MetaFields = TransformEnumerable(value.MetaFields, x => Transform(x))
            };
        }

        /// <summary>
        /// Phase settings are mapped one by one; the skip flags are copied as they are.
        /// </summary>
        public static ProtocolPhaseDTO Transform(IProtocolPhase value)
        {
            return new ProtocolPhaseDTO
            {
                Id = value.Id,
                PhaseType = value.PhaseType,
                Settings = TransformEnumerable(value.Settings, x => Transform(x)),
                CanSkip = value.CanSkip,
                CanSkipStep = value.CanSkipStep
            };
        }

        public static ProtocolSettingDTO Transform(IProtocolSetting value)
        {
            return new ProtocolSettingDTO
            {
                Type = value.Type,
                Value = value.Value,
            };
        }

        public static ProtocolMetaFieldDTO Transform(IProtocolMetaField value)
        {
            return new ProtocolMetaFieldDTO
            {
                Type = value.Type,
                Value = ProtocolMetaFieldTypeHelper.SerializedValueType(value.Type, value.Value),
            };
        }

        /// <summary>
        /// Rebuilds the plan from the default protocol implementations, so the received plan is a
        /// DefaultProtocolPlan whatever concrete type was sent.
        /// </summary>
        public static IProtocolPlan Transform(ProtocolPlanDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            var phases = TransformEnumerable(dto.Phases, x => Transform(x));
            var metaFields = TransformEnumerable(dto.MetaFields, x => Transform(x));
            return new DefaultProtocolPlan(dto.Type, dto.SubType, dto.IntensityType, phases, metaFields);
        }

        /// <summary>
        /// Settings are rebuilt first and handed to the phase constructor together with the id,
        /// type and skip flags.
        /// </summary>
        public static IProtocolPhase Transform(ProtocolPhaseDTO dto)
        {
            var settings = TransformEnumerable(dto.Settings, x => Transform(x));
            return new DefaultProtocolPhase(dto.Id, dto.PhaseType, settings, dto.CanSkip, dto.CanSkipStep);
        }

        public static IProtocolSetting Transform(ProtocolSettingDTO dto)
        {
            return new DefaultProtocolSetting(dto.Type, dto.Value);
        }

        public static IProtocolMetaField Transform(ProtocolMetaFieldDTO dto)
        {
            // Received meta field values are passed on without the conversion the outbound
            // overload applies.
            return new DefaultProtocolMetaField(dto.Type, dto.Value, null);
        }

        // Protocol Data

        public static ProtocolDataPoint Transform(ProtocolDataPointDTO dto)
        {
            // Time and ExpectedDuration are rebuilt from whole milliseconds, so any
            // sub-millisecond part lost on sending stays lost.
            return new ProtocolDataPoint(dto.PhaseId, dto.PhaseType, TimeSpan.FromMilliseconds(dto.Time), dto.Value, dto.StepNumber, dto.StepType, TimeSpan.FromMilliseconds(dto.ExpectedDuration));
        }

        public static ProtocolStateData Transform(ProtocolStateDataDTO dto)
        {
            // A missing state DTO yields an empty ProtocolStateData rather than null, so the
            // SessionData built from it always gets a state object.
            if (dto == null)
            {
                return new ProtocolStateData();
            }

            return new ProtocolStateData(dto.ProtocolPhaseId, dto.ProtocolPhaseType, dto.CurrentStepType, TimeSpan.FromMilliseconds(dto.CurrentStepStartTime), TimeSpan.FromMilliseconds(dto.CurrentStepElapsedTime), TimeSpan.FromMilliseconds(dto.CurrentStepDurationTime), dto.CurrentStepValue, dto.CurrentStepCount);
        }

        public static ProtocolDataPointDTO Transform(ProtocolDataPoint value)
        {
            // Both time spans are truncated to whole milliseconds by the ulong casts.
            return new ProtocolDataPointDTO
            {
                PhaseId = value.PhaseId,
                PhaseType = value.PhaseType,
                StepNumber = value.StepNumber,
                StepType = value.StepType,
                ExpectedDuration = (ulong)value.ExpectedDuration.TotalMilliseconds,
                Time = (ulong)value.Time.TotalMilliseconds,
                Value = value.Value,
            };
        }

        /// <summary>
        /// CurrentPhaseId and CurrentPhaseType map to the DTO's ProtocolPhaseId and
        /// ProtocolPhaseType; the three step times are sent as truncated whole milliseconds.
        /// </summary>
        public static ProtocolStateDataDTO Transform(ProtocolStateData value)
        {
            return new ProtocolStateDataDTO
            {
                ProtocolPhaseId = value.CurrentPhaseId,
                ProtocolPhaseType = value.CurrentPhaseType,
                CurrentStepType = value.CurrentStepType,
                CurrentStepCount = value.CurrentStepCount,
                CurrentStepValue = value.CurrentStepValue,
                CurrentStepStartTime = (ulong)value.CurrentStepStartTime.TotalMilliseconds,
                CurrentStepElapsedTime = (ulong)value.CurrentStepElapsedTime.TotalMilliseconds,
                CurrentStepDurationTime = (ulong)value.CurrentStepDurationTime.TotalMilliseconds,
            };
        }
    }
}
