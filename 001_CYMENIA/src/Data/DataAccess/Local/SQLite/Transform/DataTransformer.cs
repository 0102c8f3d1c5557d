/*
 * Converts between model entities (athletes, organizations, session metadata and data, protocol
 * plans, devices, thresholds and maximal metrics) and the SQLite DTO rows that store them, in both
 * directions, through static Transform overloads chosen by argument type. Nested values such as
 * protocol plans, device lists, thresholds, maximal metrics and session measurements are turned
 * into blob DTOs and written as JSON strings with JsonUtil, then read back by deserializing and
 * transforming each nested DTO. Entities read from a row also receive their primary sync handle
 * from PrimaryId/PrimaryVTS. The row's ModifiedFields text is renamed, name by name, into entity
 * field names through the MapDTOFieldNameToEntityFieldName overload for that DTO type. Writing an
 * entity back copies its sync handle into the row, or clears the handle columns when there is
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO.DataBlob;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO.MaximalBlob;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO.ProtocolsBlob;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO.ThresholdZonesBlob;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.Transform
{
	/// <summary>
	/// Provides bi-directional transformations between
	/// database Data Transfer Objects (DTOs) and model entities.
	/// </summary>
	class DataTransformer : BaseDataTransform
	{

		// Athlete

		public static Athlete Transform(AthleteDTO dto)
		{
			// A null row gives a default-constructed Athlete rather than null, so callers always
			// get an object back from this overload.
			if(null == dto) return new Athlete();

			// EnumParse gets Centimeter, Kilogram and Male as the second argument for height unit,
			// weight unit and sex, while the writer stores these fields as EnumString text, so
			// both sides must keep the same enum types. BirthDate is cut to its Date part here and
			// on write, so any time of day is dropped.
			var rslt = new Athlete(isDeleted: dto.Deleted,
								   organizationIdentifier: WarnIfEmpty(dto.OrganizationId, "athlete dto org id invalid"),
								   identification: WarnIfEmpty(dto.Id, "athlete dto id invalid"), // athlete id not in "vts:sysId" format yet so leave SyncEntityVersion.ZERO (vts = 0)
								   version: SyncEntityVersion.ZERO,
								   name: OrEmpty(dto.Name),
								   birthDate: dto.BirthDate.Date,
								   height: dto.Height,
								   heightUnit: EnumParse(dto.HeightUnit, CYMENIA.Common.Data.Units.HeightUnit.Centimeter),
								   weight: dto.Weight,
								   weightUnit: EnumParse(dto.WeightUnit, CYMENIA.Common.Data.Units.WeightUnit.Kilogram),
								   sex: EnumParse(dto.Sex, CYMENIA.Common.Data.AthleteSex.Male),
								   notes: OrEmpty(dto.Notes));

			// Runs after construction because the handle is not a constructor argument; it is only
			// set when the row has a PrimaryId.
			AssignSyncHandles(rslt, dto);

			// ModifiedFields is parsed by FieldNames.From, and each column name is renamed to its
			// entity field before being added to ModifiedSinceLastSyncFields; a null or empty
			// column adds nothing.
			if (!string.IsNullOrEmpty(dto.ModifiedFields))
			{
				var names = (from x in FieldNames.From(dto.ModifiedFields).Values
							 select MapDTOFieldNameToEntityFieldName(dto, x));

				rslt.ModifiedSinceLastSyncFields.Add(names);
			}

			return rslt;
		}

		/// <summary>
		/// The overload is chosen at compile time by the static DTO type at the call site, so each
		/// DTO type needs its own overload for its renames to apply. For athletes every name is
		/// returned unchanged, for example "Notes" stays "Notes".
		/// </summary>
		public static string MapDTOFieldNameToEntityFieldName(AthleteDTO dto, string name)
		{
			// no exceptions so far, hooking here is the only reason we'd enumerate fields separately
			return name;
		}

		public static AthleteDTO Transform(Athlete value)
		{
			if(null == value) return new AthleteDTO();

			// VTS is written from Version.vts, but the reader above always builds the athlete with
			// SyncEntityVersion.ZERO, so this column does not come back on read.
			var rslt = new AthleteDTO
						{
							Id = WarnIfEmpty(value.Identification, "athlete id invalid"),
							VTS = value.Version.vts,
							OrganizationId = WarnIfEmpty(value.OrganizationIdentifier, "athlete org id invalid"),
							Deleted = value.Deleted,
							Name = OrEmpty(value.Name),
							BirthDate = value.BirthDate.Date,
							Weight = value.Weight,
							WeightUnit = EnumString(value.WeightUnit),
							Height = value.Height,
							HeightUnit = EnumString(value.HeightUnit),
							Sex = EnumString(value.Sex),
							Notes = OrEmpty(value.Notes),
						};

			// Runs after the initializer so the sync columns reflect the entity's current primary
			// handle, or are cleared when it has none.
			AssignSyncIds(rslt, value);
			return rslt;
		}

		/// <summary>
		/// Private so the class cannot be instantiated; it is used only through its static members.
		/// </summary>
		private DataTransformer() { }

		// common

		public static void AssignSyncHandles(BaseSyncEntity syncEntity, EntityDTO dto)
		{
			// A null or empty PrimaryId leaves SyncHandlePrimary as the entity constructor set it;
			// otherwise PrimaryVTS is wrapped in a SyncEntityVersion and paired with the id.
			if (!string.IsNullOrEmpty(dto.PrimaryId))
				syncEntity.SyncHandlePrimary = new SyncEntityHandle(dto.PrimaryId,
																	new SyncEntityVersion(dto.PrimaryVTS));
		}

		public static void AssignSyncIds(EntityDTO dto, BaseSyncEntity syncEntity)
		{
			// The handle is read through .Value, so the null test must come first.
			if (syncEntity.SyncHandlePrimary != null)
			{
				dto.PrimaryId = syncEntity.SyncHandlePrimary.Value.Id;
				dto.PrimaryVTS = syncEntity.SyncHandlePrimary.Value.Version.vts;
			}
			else
			{
				// Writing null and 0 when there is no handle makes the next read take the
				// empty-PrimaryId path in AssignSyncHandles, so a missing handle round-trips as
				// missing.
				dto.PrimaryId = null;
				dto.PrimaryVTS = 0;
			}
		}

		// Organization

		public static Organization Transform(OrganizationDTO dto)
		{
			// A null row gives a placeholder organization with id "-1", not deleted, version ZERO
			// and empty name and image, instead of null.
			if(null == dto) return new Organization(identification: "-1",
													isDeleted: false,
													version: SyncEntityVersion.ZERO,
													name: string.Empty,
													primaryImage: string.Empty);

			// Unlike the athlete reader, the version comes from the row's VTS, and Id is passed
			// without a WarnIfEmpty check.
			var rslt = new Organization(isDeleted: dto.Deleted,
										identification: dto.Id,
										version: new SyncEntityVersion(dto.VTS),
										name: OrEmpty(dto.Name),
										primaryImage: OrEmpty(dto.PrimaryImage),
										replaceReportImage: dto.ReplaceReportImage);

			AssignSyncHandles(rslt, dto);

			// Same rename step as for athletes; organization column names pass through unchanged.
			if (!string.IsNullOrEmpty(dto.ModifiedFields))
			{
				var names = (from x in FieldNames.From(dto.ModifiedFields).Values
							 select MapDTOFieldNameToEntityFieldName(dto, x));

				rslt.ModifiedSinceLastSyncFields.Add(names);
			}

			return rslt;
		}

		public static string MapDTOFieldNameToEntityFieldName(OrganizationDTO dto, string name)
		{
			// no exceptions so far, hooking here is the only reason we'd enumerate fields separately
			return name;
		}

		public static OrganizationDTO Transform(Organization value)
		{
			// A null organization gives an empty DTO rather than null.
			if(null == value) return new OrganizationDTO();

			var rslt = new OrganizationDTO() 
						{ 
							Id = value.Identification,
							VTS = value.Version.vts,
							Name = OrEmpty(value.Name),
							PrimaryImage = OrEmpty(value.PrimaryImage),
							ReplaceReportImage = value.ReplaceReportImage,
							Deleted = value.Deleted,
						};

			// Sets or clears PrimaryId/PrimaryVTS after the other columns, as the other writers
			// do.
			AssignSyncIds(rslt, value);
			return rslt;
		}

		// ProtocolsBlob

		/// <summary>
		/// Returns a protocol plan from its serialized DTO blob representation.
		/// </summary>
		public static IProtocolPlan Transform(ProtocolPlanDTO dto)
		{
			// A null DTO gives an empty plan of type None with no phases or meta fields, so
			// callers never receive null from this overload.
			if(null == dto)
			{
				return new DefaultProtocolPlan(type: ProtocolPlanType.None,
											   subtype: ProtocolPlanSubType.None,
											   intensityType: ProtocolIntensityType.Wattage,
											   phases: new List<IProtocolPhase>(),
											   fields: new List<IProtocolMetaField>());
			}

			// Phases and meta fields are each transformed element by element through the phase and
			// meta-field overloads below.
			return new DefaultProtocolPlan(dto.Type,
										   dto.SubType,
										   dto.IntensityType,
										   TransformEnumerable(dto.Phases,
															   x => Transform(x)),
										   TransformEnumerable(dto.MetaFields,
															   x => Transform(x)));
		}

		/// <summary>
		/// Returns a protocol phase from its serialized DTO blob representation.
		/// </summary>
		public static IProtocolPhase Transform(ProtocolPhaseDTO dto)
		{
			// There is no null branch here as there is for the plan, so each phase DTO passed in
			// must be non-null; its settings are transformed one by one.
			return new DefaultProtocolPhase(dto.Id,
											dto.PhaseType,
											TransformEnumerable(dto.Settings, x => Transform(x)),
											dto.CanSkip,
											dto.CanSkipStep);
		}

		/// <summary>
		/// Returns a protocol setting from its serialized DTO blob representation.
		/// </summary>
		public static IProtocolSetting Transform(ProtocolSettingDTO dto)
		{
			// Type and Value are copied as they are.
			return new DefaultProtocolSetting(dto.Type, dto.Value);
		}

		/// <summary>
		/// Returns a protocol meta field from its serialized DTO blob representation.
		/// </summary>
		public static IProtocolMetaField Transform(ProtocolMetaFieldDTO dto)
		{
			// Value is the serialized string produced by the meta-field writer below; null is
			// passed as the third constructor argument.
			return new DefaultProtocolMetaField(dto.Type, dto.Value, null);
		}
		
		// ProtocolsBlob

		/// <summary>
		/// Returns a protocol plan serialized DTO blob representation from its value.
		/// </summary>
		public static ProtocolPlanDTO Transform(IProtocolPlan data)
		{
			// A null plan is written as a DTO with only Type set to None. Reading it back goes
			// through the non-null branch of the plan overload, not the empty-plan branch.
			if(null == data) return new ProtocolPlanDTO { Type = ProtocolPlanType.None };

			// Phases and meta fields are turned into DTO lists with the writer overloads below,
			// mirroring the reader.
			return new ProtocolPlanDTO
				   {
					   Type = data.Type,
					   SubType = data.SubType,
					   IntensityType = data.IntensityType,
					   Phases = TransformEnumerable(data.Phases,
													x => Transform(x)),
					   MetaFields = TransformEnumerable(data.MetaFields,
														x => Transform(x)),
				   };
		}


		/// <summary>
		/// Returns a protocol phase serialized DTO blob representation from its value.
		/// </summary>
		public static ProtocolPhaseDTO Transform(IProtocolPhase data)
		{
			// Settings are converted element by element; Id, PhaseType and both skip flags are
			// copied unchanged.
			return new ProtocolPhaseDTO
				   {
					   Id = data.Id,
					   PhaseType = data.PhaseType,
					   Settings = TransformEnumerable(data.Settings,
													  x => Transform(x)),
					   CanSkip = data.CanSkip,
					   CanSkipStep = data.CanSkipStep,
				   };
		}

		/// <summary>
		/// Returns a protocol setting serialized DTO blob representation from its value.
		/// </summary>
		public static ProtocolSettingDTO Transform(IProtocolSetting data)
		{
			// Type and Value are copied unchanged, so the reader can rebuild the same setting.
			return new ProtocolSettingDTO
				   {
					   Type = data.Type,
					   Value = data.Value,
				   };
		}

		/// <summary>
		/// Returns a protocol meta field serialized DTO blob representation from its value.
		/// </summary>
		public static ProtocolMetaFieldDTO Transform(IProtocolMetaField data)
		{
			// Clean 'n Simple = serialize as string, deserialize and reconstruct on demand.
			string valueSer = ProtocolMetaFieldTypeHelper.SerializedValueType(data.Type, data.Value);

			// The stored pair is Type plus the serialized Value string; the reader passes both
			// unchanged to DefaultProtocolMetaField.
			return new ProtocolMetaFieldDTO
				   {
					   Type = data.Type,
					   Value = valueSer,
				   };
		}

		// SessionDataDTO

		public static SessionData Transform(SessionDataDTO dto)
		{
			// The DataBlob column holds one JSON SessionDataBlobDTO that bundles measurements,
			// protocol data points, log items and the protocol state.
			SessionDataBlobDTO blob = JsonUtil.DeserializeJsonFromString<SessionDataBlobDTO>(dto.DataBlob, null);

			// When deserialization yields null, the whole read fails with
			// InvalidOperationException instead of returning a session with no data.
			if(null == blob) throw new InvalidOperationException("transform sessionData failed");

			// Measurements, protocol points and log items are each rebuilt element by element with
			// the DTO-to-model overloads further down.
			var measurements = TransformEnumerable(blob.Measurements, x => Transform(x));
			var pointDatas = TransformEnumerable(blob.ProtocolData, x => Transform(x));
			var logItems = TransformEnumerable(blob.LogData, x => Transform(x));

			// The protocol state is a single object, so it goes straight through the state
			// overload rather than TransformEnumerable.
			var protoState = Transform(blob.ProtocolStateData);

			// Named and positional arguments are mixed here; the unnamed measurements, logItems,
			// pointDatas and protoState must stay in this position order.
			var rslt = new SessionData(isDeleted: dto.Deleted,
									   organizationIdentification: dto.OrganizationId,
									   athleteIdentification: dto.AthleteId,
									   sessionIdentification: dto.Id,
									   version: new SyncEntityVersion(dto.VTS),
									   measurements,
									   logItems,
									   pointDatas,
									   protoState,
									   elapsedTime: dto.ElapsedTime);

			// The handle is attached after the session is built, as for the other entity readers.
			AssignSyncHandles(rslt, dto);

			if (!string.IsNullOrEmpty(dto.ModifiedFields))
			{
				// Example: a ModifiedFields list naming DataBlob and ElapsedTime is added as
				// Measurements and ElapsedTime.
				var names=(from x in FieldNames.From(dto.ModifiedFields).Values
						   select MapDTOFieldNameToEntityFieldName(dto,x));
						
				rslt.ModifiedSinceLastSyncFields.Add(names);
			}

			return rslt;
		}

		public static string MapDTOFieldNameToEntityFieldName(SessionDataDTO dto, string name)
		{
			// The case labels are nameof constants fixed at compile time, so renaming a DTO
			// property changes the text matched here, while ModifiedFields text already stored
			// keeps the old name and would then fall to default.
			switch (name)
			{
				// A change to any measurement, data point, log item or protocol state in the blob
				// is reported under Measurements alone.
				case (nameof(dto.DataBlob)): // DataBlob DTO is bundle of entity's measurements/datapoints
				{
					return nameof(SessionData.Measurements);   // Measurements entity is representative of all
				}                                              // measurements/datapoints bundled in blob.

				// Listed explicitly even though the name is unchanged.
				case (nameof(dto.ElapsedTime)):
					{
						return nameof(SessionData.ElapsedTime);
					}

				// Any other column, such as Deleted, is assumed to share its name with the entity
				// property.
				default:
					{
						return name;
					}
			}
		}

		public static SessionDataDTO Transform(SessionData value)
		{
			// The entity-to-DTO direction builds the same blob shape the reader expects: state,
			// measurements, protocol points and log items.
			var state = Transform(value.ProtocolStateData);
			var measures = TransformEnumerable(value.GetMeasurements(), x => Transform(x));
			var pointDatas = TransformEnumerable(value.ProtocolData, x => Transform(x));
			var logItems = TransformEnumerable(value.LogData, x => Transform(x));

			var blob = new SessionDataBlobDTO
					   {
						   ProtocolStateData = state,
						   Measurements = measures,
						   ProtocolData = pointDatas,
						   LogData = logItems,
					   };

			// The whole blob becomes one string, so any change to one measurement rewrites the
			// entire DataBlob column.
			var blobJson = JsonUtil.SerializeJsonIntoString(blob);

			// ModifiedFields is not set here; only the identity, deletion, version, elapsed time
			// and blob columns are filled.
			var rslt = new SessionDataDTO
					   {
						   OrganizationId = value.OrganizationId,
						   AthleteId = value.AthleteId,
						   Deleted = value.Deleted,
						   Id = value.Identification,
						   VTS = value.Version.vts,

						   ElapsedTime = value.ElapsedTime,
						   DataBlob = blobJson,
					   };

			// Sync columns are filled last, after the blob is in place.
			AssignSyncIds(rslt, value);

			return rslt;
		}

		public static MeasurementDataDTO Transform(MeasurementData value)
		{
			// MeasurementData exposes its points through an enumerator, which is turned into a
			// sequence so TransformEnumerable can map it.
			IEnumerable<MeasurementDataPoint> points = value.GetEnumerator().ToIEnumerable();
			IList<MeasurementDataPointDTO> pointers = TransformEnumerable(points,
																		  x => Transform(x));

			// Units are not stored; the reader rebuilds them from the measurement type's
			// DefaultUnits.
			return new MeasurementDataDTO
			{
				MeasurementType = value.MeasurementType,
				MeasurementChannel = value.MeasurementChannel,
				DataPoints = pointers,
				DeviceIdentifiers = OrEmpty(value.DeviceIdentifiers),
			};
		}

		public static MeasurementDataPointDTO Transform(MeasurementDataPoint value)
		{
			// Only Time and Value are kept, so the isReal flag of a point is not stored.
			return new MeasurementDataPointDTO { Time = value.Time, Value = value.Value };
		}

		public static ProtocolDataPointDTO Transform(ProtocolDataPoint value)
		{
			// Every protocol point field is copied one to one; the reader below rebuilds the point
			// from the same seven values.
			return new ProtocolDataPointDTO
			{
				PhaseId = value.PhaseId,
				PhaseType = value.PhaseType,
				Time = value.Time,
				Value = value.Value,
				StepNumber = value.StepNumber,
				StepType = value.StepType,
				ExpectedDuration = value.ExpectedDuration
			};
		}

		public static ProtocolStateDataDTO Transform(ProtocolStateData value)
		{
			// The current step fields are copied one to one; the reader passes the same values
			// back to the ProtocolStateData constructor.
			return new ProtocolStateDataDTO
					{
						CurrentPhaseId = value.CurrentPhaseId,
						CurrentPhaseType = value.CurrentPhaseType,

						CurrentStepType = value.CurrentStepType,
						CurrentStepStartTime = value.CurrentStepStartTime,
						CurrentStepElapsedTime = value.CurrentStepElapsedTime,
						CurrentStepDurationTime = value.CurrentStepDurationTime,
						CurrentStepValue = value.CurrentStepValue,
						CurrentStepCount = value.CurrentStepCount,
					};
		}

		public static SessionLogItemDTO Transform(SessionLogItem value)
		{
			// The log type is stored as enum text and a null Detail goes through OrEmpty.
			return new SessionLogItemDTO
			{
				Type = EnumString(value.Type),
				Detail = OrEmpty(value.Detail),
				Time = value.Time,
				Value = value.Value,
			};
		}

		public static MeasurementData Transform(MeasurementDataDTO dto)
		{
			var points = TransformEnumerable(dto.DataPoints, x => Transform(x));

			// The constructor takes channel before type, the reverse of the DTO order, and the
			// units come from DefaultUnits, so data saved with other units reads back with the
			// default units for that type.
			return new MeasurementData(dto.MeasurementChannel,
									   dto.MeasurementType,
									   dto.MeasurementType.DefaultUnits(),
									   points,
									   OrEmpty(dto.DeviceIdentifiers));
		}

		public static MeasurementDataPoint Transform(MeasurementDataPointDTO dto)
		{
			// Each loaded point is marked isReal: true, since the DTO carries only Time and Value.
			return new MeasurementDataPoint(dto.Time, dto.Value, isReal: true);
		}

		public static ProtocolDataPoint Transform(ProtocolDataPointDTO dto)
		{
			// Named arguments copy every stored field back into the point.
			return new ProtocolDataPoint(phaseId: dto.PhaseId,
										 phaseType: dto.PhaseType,
										 time: dto.Time,
										 value: dto.Value,
										 stepNumber: dto.StepNumber,
										 stepType: dto.StepType,
										 expectedDuration: dto.ExpectedDuration);
		}

		public static ProtocolStateData Transform(ProtocolStateDataDTO dto)
		{
			// The DTO's CurrentPhaseId and CurrentPhaseType become the protocolPhaseId and
			// protocolPhaseType arguments; the step fields keep their names.
			return new ProtocolStateData(protocolPhaseId: dto.CurrentPhaseId,
										 protocolPhaseType: dto.CurrentPhaseType,
										 currentStepType: dto.CurrentStepType,
										 currentStepStartTime: dto.CurrentStepStartTime,
										 currentStepElapsedTime: dto.CurrentStepElapsedTime,
										 currentStepDurationTime: dto.CurrentStepDurationTime,
										 currentStepValue: dto.CurrentStepValue,
										 currentStepCount: dto.CurrentStepCount);
		}

		public static SessionLogItem Transform(SessionLogItemDTO dto)
		{
			// EnumParse gets General as the second argument for the type text; Detail is passed as
			// stored, without OrEmpty.
			return new SessionLogItem(time: dto.Time,
									  type: EnumParse(dto.Type, MeasurementRecordType.General),
									  value: dto.Value,
									  detail: dto.Detail);
		}
	
		// SessionMeta 

		public static SessionRecord Transform(SessionRecordDTO dto)
		{
			// StartTime is turned into a UTC DateTime through UtcDateTime; EnumParse gets None for
			// the plan type and Ready for the state as second arguments.
			return new SessionRecord(WarnIfEmpty(dto.Id, "session record id invalid"), 
									 OrEmpty(dto.Name), 
									 dto.StartTime.UtcDateTime,
									 EnumParse(dto.PlanType, ProtocolPlanType.None),
									 EnumParse(dto.State, SessionState.Ready));
		}
			
		/// <summary>
		/// Returns a session metadata DTO from its value.
		/// </summary>
		public static SessionMetaDTO Transform(SessionMeta value)
		{
			// Devices and plan are serialized before the initializer so their JSON strings can be
			// placed in the blob columns.
			string devicesBlob = SerializeDevicesBlob(value.Devices);
			// A null plan still yields a JSON string, because the plan writer returns a None-typed
			// DTO for null.
			string protocolBlob = SerializeProtocolBlob(value.ProtocolPlan);

			// AthleteForSession and SystemMeta are read without null checks, so both must be set
			// on the value. Start and end times go through ToUniversalTime, which treats a
			// DateTime of Unspecified kind as local time, and are then stored as DateTimeOffset at
			// offset zero. VO2 fields without a value are stored as null, and so are thresholds
			// and maximal metrics when absent.
			var rslt = new SessionMetaDTO
					   {
						   Id = WarnIfEmpty(value.Identification, "session meta id invalid"),
						   VTS = value.Version.vts,
						   OrganizationId = WarnIfEmpty(value.OrganizationId, "session meta org id invalid"),
						   Deleted = value.Deleted,
						   AthleteId = value.AthleteForSession.Identification,
						   AthleteHeight = value.AthleteForSession.Height,
						   AthleteHeightUnit = EnumString(value.AthleteForSession.HeightUnit),
						   AthleteWeight = value.AthleteForSession.Weight,
						   AthleteWeightUnit = EnumString(value.AthleteForSession.WeightUnit),
						   Name = OrEmpty(value.Name),
						   StartTime = value.StartTime == null ? (DateTimeOffset?)null
																: value.StartTime.Value.ToUniversalTime(),
						   EndTime = value.EndTime == null ? (DateTimeOffset?)null
														   : value.EndTime.Value.ToUniversalTime(),
						   TimeZoneName = value.TimeZoneName,
						   TimeZoneOffset = value.TimeZoneOffset,
						   Notes = OrEmpty(value.Notes),
						   State = EnumString(value.State),
						   SystemAppVersion = OrEmpty(value.SystemMeta.AppVersion),
						   SystemName = OrEmpty(value.SystemMeta.Name),
						   SystemModel = OrEmpty(value.SystemMeta.Model),
						   SystemPlatform = OrEmpty(value.SystemMeta.Platform),
						   SystemPlatformVersion = OrEmpty(value.SystemMeta.PlatformVersion),
						   VO2VenturiSize = value.VO2VenturiSize.HasValue
														? EnumString(value.VO2VenturiSize) 
														: null,
						   VO2VolumeCorrectionMode = value.VO2VolumeCorrectionMode.HasValue
																? EnumString(value.VO2VolumeCorrectionMode) 
																: null,
						   VO2MaskSize = value.VO2MaskSize.HasValue
														? EnumString(value.VO2MaskSize) 
														: null,												  
						   DevicesBlob = OrEmpty(devicesBlob),
						   PlanType = EnumString(value.HasProtocolPlan ? value.ProtocolPlan.Type : ProtocolPlanType.None),
						   ProtocolPlanBlob = OrEmpty(protocolBlob),
						   ActivityType = EnumString(value.ActivityType),
						   SummaryExcluded = value.SummaryExcluded,
						   ThresholdsBlob = SerializeThresholdsBlob(value.Thresholds),
						   MaximalBlob = SerializeMaximalBlob(value.Maximal),
					   };

			// Sync columns are set last, as in the other writers.
			AssignSyncIds(rslt, value);

			return rslt;
		}

		/// <summary>
		/// Returns a metadata value from its DTO.
		/// </summary>
		public static SessionMeta Transform(SessionMetaDTO dto)
		{
			// The athlete snapshot uses only the five athlete columns, with the same unit defaults
			// as the Athlete reader.
			var athlete = new SessionAthlete(dto.AthleteId,
											 dto.AthleteWeight,
											 EnumParse(dto.AthleteWeightUnit, CYMENIA.Common.Data.Units.WeightUnit.Kilogram),
											 dto.AthleteHeight,
											 EnumParse(dto.AthleteHeightUnit, CYMENIA.Common.Data.Units.HeightUnit.Centimeter));
										 
			// An empty plan column gives a null plan; a blob whose Plan is null gives the empty
			// None plan.
			IProtocolPlan deserPlan = DeserializeProtocolBlob(dto.ProtocolPlanBlob);
			// Devices never come back null; an empty or unreadable column gives an empty list.
			var devices = DeserializeDevicesBlob(dto.DevicesBlob);

			// UtcDateTime gives DateTime values of Utc kind, matching the conversion on write. A
			// VO2 column that is null or empty reads back as null, and only non-empty text goes
			// through EnumParse with its default.
			var rslt = new SessionMeta(isDeleted: dto.Deleted,
									   organizationIdentification: WarnIfEmpty(dto.OrganizationId, "session meta dto org id invalid"),
									   identification: WarnIfEmpty(dto.Id, "session meta dto id invalid"),
									   version: new SyncEntityVersion(dto.VTS),
									   athlete: athlete,
									   startTime: (dto.StartTime.HasValue 
																? dto.StartTime.Value.UtcDateTime
																: (DateTime?)null),
									   endTime: (dto.EndTime.HasValue 
												? dto.EndTime.Value.UtcDateTime
												: (DateTime?)null),
									   timeZoneName: dto.TimeZoneName,
									   timeZoneOffset: dto.TimeZoneOffset,
									   name: OrEmpty(dto.Name),
									   notes: OrEmpty(dto.Notes),
									   state: EnumParse(dto.State, SessionState.Ready),
									   plan: deserPlan,
									   systemMeta: new SystemMeta(dto.SystemAppVersion,
																  dto.SystemName,
																  dto.SystemModel,
																  dto.SystemPlatform,
																  dto.SystemPlatformVersion),
									   devices: devices,
									   venturiSize: string.IsNullOrEmpty(dto.VO2VenturiSize) 
														? (VO2VenturiSize?)null
														: EnumParse(dto.VO2VenturiSize, VO2VenturiSize.Medium),
									   volumeCorrection: string.IsNullOrEmpty(dto.VO2VolumeCorrectionMode) 
														? (VO2VolumeCorrectionMode?)null
														: EnumParse(dto.VO2VolumeCorrectionMode, VO2VolumeCorrectionMode.STPD),
									   maskSize: string.IsNullOrEmpty(dto.VO2MaskSize) 
														? (VO2MaskSize?)null
														: EnumParse(dto.VO2MaskSize, VO2MaskSize.Medium),
									   activityType: EnumParse(dto.ActivityType, ActivityType.Unknown),
									   summaryExcluded: dto.SummaryExcluded,
									   thresholds: DeserializeThresholdsBlob(dto.ThresholdsBlob),
									   maximal: DeserializeMaximalBlob(dto.MaximalBlob)
									  );

			// The handle is attached after construction, as for the other entity readers.
			AssignSyncHandles(rslt, dto);

			if (!string.IsNullOrEmpty(dto.ModifiedFields))
			{
				// Example: ModifiedFields naming AthleteHeight and AthleteWeight yields
				// AthleteForSession twice, and both entries are passed to Add.
				var names=(from x in FieldNames.From(dto.ModifiedFields).Values
						   select MapDTOFieldNameToEntityFieldName(dto,x));
						
				rslt.ModifiedSinceLastSyncFields.Add(names);
			}

			return rslt;
		}

		public static string MapDTOFieldNameToEntityFieldName(SessionMetaDTO dto, string name)
		{
			switch (name)
			{
				// Each blob column maps to the entity property that holds the whole blob content,
				// so a change to one device or plan phase is reported for the whole property.
				case (nameof(dto.DevicesBlob)): // blob is containter for multiple entities
				{
					return nameof(SessionMeta.Devices); // this represents all those entities
				}
				case (nameof(dto.ProtocolPlanBlob)): // blob is containter for multiple entities
				{
					return nameof(SessionMeta.ProtocolPlan); // this represents all those entities
				}
				case (nameof(dto.ThresholdsBlob)):
				{
					return nameof(SessionMeta.Thresholds);
				}
				case (nameof(dto.MaximalBlob)):
				{
					return nameof(SessionMeta.Maximal);
				}
				// Each of the five athlete columns maps to AthleteForSession, since they are
				// stored flat but form one value on the entity.
				case (nameof(dto.AthleteId)):
				{
					return nameof(SessionMeta.AthleteForSession);
				}
				case (nameof(dto.AthleteHeight)):
				{
					return nameof(SessionMeta.AthleteForSession);
				}
				case (nameof(dto.AthleteHeightUnit)):
				{
					return nameof(SessionMeta.AthleteForSession);
				}
				case (nameof(dto.AthleteWeight)):
				{
					return nameof(SessionMeta.AthleteForSession);
				}
				case (nameof(dto.AthleteWeightUnit)):
				{
					return nameof(SessionMeta.AthleteForSession);
				}
				// Each of the five System columns maps to SystemMeta, for the same reason.
				case (nameof(dto.SystemAppVersion)):
				{
					return nameof(SessionMeta.SystemMeta);
				}
					
				case (nameof(dto.SystemModel)):
				{
					return nameof(SessionMeta.SystemMeta);
				}	
					
				case (nameof(dto.SystemName)):
				{
					return nameof(SessionMeta.SystemMeta);
				}	
					
				case (nameof(dto.SystemPlatform)):
				{
					return nameof(SessionMeta.SystemMeta);
				}	
					
				case (nameof(dto.SystemPlatformVersion)):
				{
					return nameof(SessionMeta.SystemMeta);
				}	
					
				// The VO2 columns keep their names but are listed explicitly.
				case (nameof(dto.VO2VenturiSize)):
				{
					return nameof(SessionMeta.VO2VenturiSize);
				}				
					
				case (nameof(dto.VO2VolumeCorrectionMode)):
				{
					return nameof(SessionMeta.VO2VolumeCorrectionMode);
				}	
					
				case (nameof(dto.VO2MaskSize)):
				{
					return nameof(SessionMeta.VO2MaskSize);
				}	
					
				// Any other column, for example Name or Notes, is assumed to share its name with
				// the entity property.
				default:
				{
					return name;
				}
			}
		}

		public static DeviceMetaDTO Transform(DeviceMeta value)
		{
			// Values are copied as they are; on read every field except the identifier goes
			// through OrEmpty.
			return new DeviceMetaDTO
				   {
					   UniqueIdentifier = value.Identifier,
					   DisplayName = value.DisplayName,
					   ManufacturerName = value.ManufacturerName, 
					   ModelNumber = value.ModelNumber,
					   SerialNumber = value.SerialNumber,
					   SystemID = value.SystemID,
					   UserDescription = value.UserDescription,
				   };
		}

		public static DeviceMeta Transform(DeviceMetaDTO value)
		{
			// The identifier is passed as stored; the other text fields go through OrEmpty.
			return new DeviceMeta(identifier: value.UniqueIdentifier,
								  displayName: OrEmpty(value.DisplayName),
								  systemID: OrEmpty(value.SystemID),
								  modelNumber: OrEmpty(value.ModelNumber),
								  serialNumber: OrEmpty(value.SerialNumber),
								  manufacturerName: OrEmpty(value.ManufacturerName),
								  userDescription: OrEmpty(value.UserDescription));
		}

		// Thresholds / maximal metrics

		public static ThresholdZonesDTO Transform(TrainingZoneContainer value)
		{
			// VT1 and VT2 are transformed directly, so both must be non-null here, although the
			// reader accepts missing thresholds.
			return new ThresholdZonesDTO
				   {
					   CalculationType = value.CalculationType,
					   IsEdited = value.IsEdited,
					   VT1 = Transform(value.VT1),
					   VT2 = Transform(value.VT2),
					   Zones = TransformEnumerable(value.Zones, x => Transform(x)),
				   };
		}

		public static ThresholdDTO Transform(Threshold value)
		{
			// All six values are written, including CalorieValue.
			return new ThresholdDTO
				   {
					   TimeInSeconds = value.TimeInSeconds,
					   HeartRateValue = value.HeartRateValue,
					   VO2Value = value.VO2Value,
					   VCO2Value = value.VCO2Value,
					   IntensityValue = value.IntensityValue,
					   CalorieValue = value.CalorieValue,
				   };
		}

		public static TrainingZoneDTO Transform(TrainingZone value)
		{
			// The zone type is stored as enum text; the other values are copied unchanged.
			return new TrainingZoneDTO
				   {
					   Type = EnumString(value.ZoneType),
					   BPM = value.HeartRate,
					   VO2 = value.Vo2,
					   VCO2 = value.VCo2,
					   Intensity = value.Intensity,
					   Calories = value.Calories,
					   IntensityUnit = value.IntensityUnit,
				   };
		}

		/// <summary>
		/// A missing threshold loads as Threshold.Zero; calories are computed again from VO2 and
		/// VCO2.
		/// </summary>
		public static TrainingZoneContainer Transform(ThresholdZonesDTO dto)
		{
			// Zones come before VT1 and VT2 in this constructor, unlike the DTO order.
			return new TrainingZoneContainer(dto.CalculationType,
											 TransformEnumerable(dto.Zones, x => Transform(x)),
											 dto.VT1 == null ? Threshold.Zero : Transform(dto.VT1),
											 dto.VT2 == null ? Threshold.Zero : Transform(dto.VT2),
											 dto.IsEdited);
		}

		public static Threshold Transform(ThresholdDTO dto)
		{
			// The constructor order is time, heart rate, VO2, intensity, then VCO2, which differs
			// from the DTO property order; keep it when adding fields.
			return new Threshold(dto.TimeInSeconds, dto.HeartRateValue, dto.VO2Value, dto.IntensityValue, dto.VCO2Value);
		}

		public static TrainingZone Transform(TrainingZoneDTO dto)
		{
			// Positional order is BPM, VO2, Calories, Intensity, IntensityUnit, VCO2; EnumParse
			// gets VeryLight as the second argument for the zone type.
			return new TrainingZone(EnumParse(dto.Type, TrainingZoneTypes.VeryLight),
									dto.BPM, dto.VO2, dto.Calories, dto.Intensity, dto.IntensityUnit, dto.VCO2);
		}

		/// <summary>
		/// All values share the VO2 time, as the container keeps them.
		/// </summary>
		public static MaximalMetricsDTO Transform(MaximalMetricsContainer value)
		{
			// The intensity unit is stored as enum text next to its value.
			return new MaximalMetricsDTO
				   {
					   IsEdited = value.IsEdited,
					   TimeInSeconds = value.Vo2.TimeInSeconds,
					   HeartRateValue = value.Hr.Value,
					   VO2Value = value.Vo2.Value,
					   IntensityValue = value.Intensity.Value,
					   IntensityUnit = EnumString(value.Intensity.Units),
					   VeValue = value.Ve.Value,
					   TvValue = value.Tv.Value,
					   RfValue = value.Rf.Value,
				   };
		}

		public static MaximalMetricsContainer Transform(MaximalMetricsDTO dto)
		{
			// The stored seconds become the shared time, for example TimeInSeconds 300 gives a
			// TimeSpan of five minutes; EnumParse gets Watts as the second argument for the
			// intensity unit.
			return MaximalMetricsFactory.Create(dto.VO2Value, dto.HeartRateValue, dto.IntensityValue,
												dto.VeValue, dto.TvValue, dto.RfValue,
												TimeSpan.FromSeconds(dto.TimeInSeconds),
												EnumParse(dto.IntensityUnit, MeasurementUnit.Watts),
												dto.IsEdited);
		}

		/// <summary>
		/// Null for no thresholds, so the column stays null.
		/// </summary>
		public static string SerializeThresholdsBlob(TrainingZoneContainer value)
		{
			// Null is written for no thresholds; otherwise the container is wrapped in
			// ThresholdDataBlobDTO before serialization.
			return value == null ? null
								 : JsonUtil.SerializeJsonIntoString(new ThresholdDataBlobDTO { Data = Transform(value) });
		}

		public static TrainingZoneContainer DeserializeThresholdsBlob(string value)
		{
			// A blob that deserializes to null, or one with no Data, gives null rather than an
			// empty container.
			var blob = JsonUtil.DeserializeJsonFromString<ThresholdDataBlobDTO>(value, null);
			return blob?.Data == null ? null : Transform(blob.Data);
		}

		public static string SerializeMaximalBlob(MaximalMetricsContainer value)
		{
			// Same pattern as thresholds: null stays null, otherwise the metrics are wrapped in
			// MaximalDataBlobDTO.
			return value == null ? null
								 : JsonUtil.SerializeJsonIntoString(new MaximalDataBlobDTO { Data = Transform(value) });
		}

		public static MaximalMetricsContainer DeserializeMaximalBlob(string value)
		{
			// A blob that deserializes to null, or one with no Data, gives null.
			var blob = JsonUtil.DeserializeJsonFromString<MaximalDataBlobDTO>(value, null);
			return blob?.Data == null ? null : Transform(blob.Data);
		}

		/// <summary>
		/// Returns a serialized/blobbed JSON representation of a protocol plan.
		/// </summary>
		public static string SerializeProtocolBlob(IProtocolPlan value)
		{
			// A null plan still produces a blob holding a None-typed plan DTO, never an empty
			// string.
			var blob = new ProtocolDataBlobDTO 
					   { 
						   Plan = Transform(value),
					   };

			return JsonUtil.SerializeJsonIntoString(blob);
		}

		/// <summary>
		/// Returns a serialized/blobbed JSON representation of device metadata.
		/// </summary>
		public static string SerializeDevicesBlob(IEnumerable<DeviceMeta> value)
		{
			// Each device is converted through the DeviceMeta writer and the list is wrapped in
			// DeviceMetaBlobDTO.
			var blob = new DeviceMetaBlobDTO 
					   { 
						   Devices = TransformEnumerable(value, x => Transform(x)), 
					   };

			return JsonUtil.SerializeJsonIntoString(blob);
		}

		/// <summary>
		/// Returns a protocol plan from its serialized/blobbed JSON representation.
		/// </summary>
		public static IProtocolPlan DeserializeProtocolBlob(string value)
		{
			// A null or empty column gives null, which differs from the empty None plan the DTO
			// overload returns.
			if (string.IsNullOrEmpty(value)) return null;

			var blob = JsonUtil.DeserializeJsonFromString<ProtocolDataBlobDTO>(value, null);

			// A non-null blob is handed to the DTO overload, whose null branch covers a blob with
			// no Plan.
			return blob == null ? null 
								: Transform(blob.Plan);
		}

		/// <summary>
		/// Returns the device list from its serialized/blobbed JSON representation.
		/// </summary>
		public static IList<DeviceMeta> DeserializeDevicesBlob(string value)
		{
			// An empty column gives a new empty list, so callers never receive null.
			if (string.IsNullOrEmpty(value)) return new List<DeviceMeta>();

			var blob = JsonUtil.DeserializeJsonFromString<DeviceMetaBlobDTO>(value, null);

			// A blob that deserializes to null also gives an empty list.
			return blob != null ? TransformEnumerable(blob.Devices, x => Transform(x))
								: new List<DeviceMeta>();
		}
	}
}
