using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dynastream.Fit;
using DateTime = System.DateTime;
using FitDateTime = Dynastream.Fit.DateTime;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.Average;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Serialization.Fit {
	/// <summary>
	/// Create FIT files using the Dynasteam FIT SDK.
	/// </summary>
	public class FitSerializer {
		/// <summary>
		/// A fixed GUID identifies this application's developer fields. Changing it breaks how
		/// readers match fields across files.
		/// </summary>
		private byte[] appId = Guid.Parse("fe9218a4-5883-11ed-9b6a-0242ac120002").ToByteArray();
		private DeveloperDataIdMesg developerIdMesg;

		private Dictionary<MeasurementIdentifier, FieldDescriptionMesg> _developerFields;

		/// <summary>
		/// Initialize a serializer.
		/// </summary>
		public FitSerializer() {
			_developerFields = new Dictionary<MeasurementIdentifier, FieldDescriptionMesg>();

			developerIdMesg = new DeveloperDataIdMesg();
			for ( int i = 0; i < appId.Length; i++ ) {
				developerIdMesg.SetApplicationId( i, appId[i] );
			}

			// Index 0 links this developer id to every FieldDescriptionMesg, which also use index
			// 0.
			developerIdMesg.SetDeveloperDataIndex( 0 );
		}

		private void RegisterMeasurementFields( IEnumerable<IMeasurementData> measurements ) {
			foreach ( var data in measurements ) {
				RegisterMeasurementField( data.MeasurementIdentifier );
			}
		}

		private void RegisterMeasurementField( MeasurementIdentifier identifier ) {
			// Field description field definition 
			int fieldCount = _developerFields.Count;
			var fieldDesc = new FieldDescriptionMesg();
			// These developer fields belong only to Record messages.
			fieldDesc.SetNativeMesgNum( ( ushort )MesgNum.Record ); // tied to record fields
			fieldDesc.SetDeveloperDataIndex( 0 );
			// The field definition number is the count of fields registered so far, so numbers run
			// 0, 1, 2 in registration order. Registering the same identifier twice overwrites the
			// entry under a new, higher number, which leaves a gap in the numbering.
			fieldDesc.SetFieldDefinitionNumber( ( byte )fieldCount );
			// Every developer value is written as Float32, which matches the float sample values.
			fieldDesc.SetFitBaseTypeId( ( byte )FitBaseType.Float32 );
			fieldDesc.SetFieldName( 0, GetMeasurementFieldName( identifier ) );
			fieldDesc.SetUnits( 0, GetMeasurementFieldUnitsName( identifier ) );

			_developerFields[identifier] = fieldDesc;
		}

		/// <summary>
		/// Serialize the given raw data along with measurement session and protocol actual data, to the
		/// given output stream. Note raw data takes precedence over the session measurements, if provided.
		/// </summary>
		/// <param name="outputStream">Stream where the FIT file data is written.</param>
		/// <param name="session">Measurement session.</param>
		/// <param name="rawData">Raw, non-averaged measurements. If null, session measurements are used.</param>
		/// <param name="protocolData">Optional protocol data.</param>
		public void Serialize( Stream outputStream, IMeasurementSession session, RawMeasurementDataSet rawData = null,
			ProtocolActualData protocolData = null ) {
			var measurements = session.Measurements;
			if ( rawData != null ) {
				measurements = rawData.DataSet.AsEnumerable();
			}

			// Filtering drops empty series and unsupported types or channels before fields are
			// registered, so only exported series get a developer field. The sort fixes the order
			// of values within each record, because the record loop relies on samples arriving
			// grouped by timestamp.
			measurements = ValidMeasurments( measurements ).OrderBy( x => MeasurementOrder( x ) );

			RegisterMeasurementFields( measurements );

			var encoder = new Encode( ProtocolVersion.V20 );
			encoder.Open( outputStream );

			// The file id and developer field descriptions must come before any record that uses
			// developer fields. Keep this order of writes.
			encoder.Write( CreateFileRecords( session ) );
			encoder.Write( CreateDeviceRecords( session ) );
			// Timer start event plus one record per distinct second. A missing start time falls back to the epoch.
			encoder.Write( CreateMeasurementRecords( session, measurements ) );
			encoder.Write( CreateWorkoutRecords( session, protocolData ) );
			encoder.Write( CreateSessionRecords( session ) );
			encoder.Write( CreateActivityRecords( session ) );

			encoder.Close();
		}

		private FitDateTime SessionStartTime( IMeasurementSession session ) {
			if ( session.StartTime.HasValue ) {
				return new FitDateTime( session.StartTime.Value.DateTime );
			}

			// A FIT timestamp of 0 marks an unknown start time.
			return new FitDateTime( 0 );
		}

		private FitDateTime SessionEndTime( IMeasurementSession session ) {
			if ( session.EndTime.HasValue ) {
				return new FitDateTime( session.EndTime.Value.DateTime );
			}

			// When there is no end time, it is derived as start plus elapsed time. If start is
			// also missing, the result is epoch plus elapsed time.
			return new FitDateTime( SessionStartTime( session ).GetDateTime() + session.ElapsedTime );
		}

		private List<Mesg> CreateFileRecords( IMeasurementSession session ) {
			var messages = new List<Mesg>();

			var fileIdMesg = new FileIdMesg();
			fileIdMesg.SetType( Dynastream.Fit.File.Activity );
			fileIdMesg.SetManufacturer( Manufacturer.Development );
			fileIdMesg.SetProduct( 1 );
			fileIdMesg.SetTimeCreated( new FitDateTime( DateTime.Now ) );
			messages.Add( fileIdMesg );

			developerIdMesg.SetApplicationVersion( Constants.VO2CommonLibraryVersion.ToUInt() );
			messages.Add( developerIdMesg );

			// Field descriptions must be written before records that reference them.
			messages.AddRange( _developerFields.Values );

			var userProfileMesg = new UserProfileMesg();
			// The byte cast truncates ages outside 0 to 255. Any sex other than Male is written as
			// Female.
			userProfileMesg.SetAge( ( byte )session.AthleteAge );
			userProfileMesg.SetGender( session.AthleteSex == AthleteSex.Male
				? Gender.Male
				: Gender.Female );
			userProfileMesg.SetHeight( session.AthleteHeightMeters() );
			userProfileMesg.SetWeight( session.AthleteWeightKilograms() );
			messages.Add( userProfileMesg );

			return messages;
		}

		private List<Mesg> CreateDeviceRecords( IMeasurementSession session ) {
			var messages = new List<Mesg>();

			FitDateTime timestamp = SessionStartTime( session );

			var mesg = new DeviceInfoMesg();
			// Index 0 is the host application, and measurement devices start at index 1.
			mesg.SetDeviceIndex( 0 );
			// This field will be truncated to 16 characters
			mesg.SetProductName( $"Oxymetry Desk {session.SystemAppVersion}, {session.SystemPlatform} {session.SystemPlatformVersion}, {session.SystemModel}" );
			mesg.SetTimestamp( timestamp );
			messages.Add( mesg );

			byte deviceIndex = 1;
			foreach ( IDeviceInfo device in session.Devices ) {
				mesg = new DeviceInfoMesg();
				// The index is a byte, so more than 254 devices would wrap around.
				mesg.SetDeviceIndex( deviceIndex++ );
				mesg.SetTimestamp( timestamp );

				var strBuilder = new System.Text.StringBuilder();
				strBuilder.Append( device.DisplayName ?? "" );

				// Connection identifier
				if ( !string.IsNullOrEmpty( device.SerialNumber ) ) {
					strBuilder.Append( $" ({device.SerialNumber})" );
				}

				strBuilder.Append( $" ({device.ModelNumber} {device.SystemID} {device.ManufacturerName})" );

				// Device info
				if ( !string.IsNullOrEmpty( device.Extra ) ) {
					strBuilder.Append( $" {device.Extra}" );
				}

				if ( !string.IsNullOrEmpty( device.UserDescription ) ) {
					strBuilder.Append( $" - {device.UserDescription}" );
				}

				// This field will be truncated to 16 characters
				mesg.SetProductName( strBuilder.ToString() );
				messages.Add( mesg );
			}

			return messages;
		}

		private List<Mesg> CreateMeasurementRecords( IMeasurementSession session,
			IEnumerable<IMeasurementData> measurements ) {
			var messages = new List<Mesg>();

			// Assume requested average is at least a second
			measurements = AverageMeasurementDataStudyBuilder.Builder().Factory( new DefaultMeasurementFactory() )
				.AverageInterval( TimeSpan.FromSeconds( 1 ) ).Measurements( measurements ).Create().DataSet;

			var enumerator = new MeasurementEnumerator( measurements );
			// When StartTime has no value, this falls back to the epoch like SessionStartTime.
			DateTimeOffset measurementTime = session.StartTime ?? new DateTimeOffset( SessionStartTime( session ).GetDateTime() ).ToLocalTime();
			DateTime lastRecordTimestamp = DateTime.MinValue;

			RecordMesg record = null;

			//
			// Add a start timer event to the start of each lap
			//
			var eventMesg = new EventMesg();
			eventMesg.SetTimestamp( new FitDateTime( measurementTime.DateTime ) );
			eventMesg.SetEvent( Event.Timer );
			eventMesg.SetEventType( EventType.Start );
			messages.Add( eventMesg );

			var samples = enumerator.ToIEnumerable();

			// Not sure if this is correct per spec, but it seems to make the most sense.
			//
			// Note: the official FIT output uses a single record per measurement set which is a
			// representation where the multiple measurement values have the same time stamp.
			// It appears InTrainer actually makes these calculations back from the native FIT file.
			foreach ( MeasurementSample sample in samples ) {
				// Only supported samples are written. Multi-channel SmO2, THb and similar
				// series are written to their developer fields, registered with suffixed names.
				if ( !IsMeasurmentSupported( sample.Identifier ) ) {
					continue;
				}

				DateTime timestamp = ( measurementTime + sample.Time ).DateTime;

				// Check if this sample is part of the last measurement event being written:
				// assume sorted list and by-timestamp equality and simply compare to the last timestamp written to
				// determine if this is part of the same record message.
				if ( record == null || timestamp != lastRecordTimestamp ) {
					// Write accumulated record
					if ( record != null ) {
						messages.Add( record );
					}

					// Create new shared timestamp record: we will add all measurements that occurred at this instant
					record = new RecordMesg();
					// Note: an alternative to this would be to search for the first record that matches this timestamp
					// as prescribed, but we can simply append new records in adjacent rows since we are outputting sorted data.
					record.SetTimestamp( new FitDateTime( timestamp ) );
					lastRecordTimestamp = timestamp;
				}

				// Fill values. Note each sample can only fill one value since the FIT record format
				// does not support two different fields of the same type also at different channels (e.g. SmO2 Channel 0 AND SmO2 Channel 1).
				// Return if we found a matching native record field
				switch ( sample.Identifier.Type ) {
					case MeasurementType.HeartRate:
						// The byte cast truncates. Heart rate and cadence above 255 wrap around.
						record.SetHeartRate( ( byte )sample.Value );
						break;
					case MeasurementType.Cadence:
						record.SetCadence( ( byte )sample.Value );
						break;
					case MeasurementType.CyclingPower:
						record.SetPower( ( ushort )sample.Value );
						break;
					case MeasurementType.Speed:
						// Speed is treated as either mph or km/h. Any other unit is passed through
						// as if it were km/h.
						float speed = sample.Value;
						// Assume speed is in miles or km always
						if ( sample.Units == MeasurementUnit.MilesPerHour ) {
							speed = MeasurementUnitConverter.Mile.ToKilometer( speed );
						}

						record.SetSpeed( MeasurementUnitConverter.Kilometer.PerHourToMetersPerSecond( speed ) );
						break;
					default:
						// Try to match developer defined fields last
						// Find the first developer field that matches this measurement type
						var field = _developerFields[sample.Identifier];
						if ( field != null ) {
							var fitField = new DeveloperField(field, developerIdMesg);
							fitField.SetValue( ( object )sample.Value );
							record.SetDeveloperField( fitField );
						}

						break;
				}
			}

			// Write final record, if any
			if ( record != null ) {
				messages.Add( record );
			}

			return messages;
		}

		private List<Mesg> CreateActivityRecords( IMeasurementSession session ) {
			var messages = new List<Mesg>();

			var startTime = SessionStartTime( session );
			var endTime = SessionEndTime( session );

			var activityMesg = new ActivityMesg();
			activityMesg.SetTimestamp( startTime );
			activityMesg.SetNumSessions( 1 );

			// BaseUtcOffset ignores daylight saving, so during DST the local timestamp is off by
			// the DST shift. A negative offset is cast to uint and wraps, which works as
			// subtraction under unsigned overflow.
			var tzOffsetSeconds = ( int )TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds;
			// Local time is computed as the FIT timestamp in seconds plus the zone offset in
			// seconds.
			activityMesg.SetLocalTimestamp( startTime.GetTimeStamp() + ( uint )tzOffsetSeconds );
			// The duration is in seconds, taken from the difference of FIT timestamps.
			activityMesg.SetTotalTimerTime( ( float )( endTime.GetTimeStamp() - startTime.GetTimeStamp() ) );
			messages.Add( activityMesg );

			return messages;
		}

		private List<Mesg> CreateWorkoutRecords( IMeasurementSession session, ProtocolActualData protocolData ) {
			List<Mesg> messages = new List<Mesg>();

			var startTime = SessionStartTime( session );
			var endTime = SessionEndTime( session );

			var lapMesg = new LapMesg();
			lapMesg.SetMessageIndex( 0 );
			lapMesg.SetTimestamp( endTime );
			lapMesg.SetStartTime( startTime );
			lapMesg.SetTotalElapsedTime( ( float )( endTime.GetTimeStamp() - startTime.GetTimeStamp() ) );
			lapMesg.SetTotalTimerTime( ( float )( endTime.GetTimeStamp() - startTime.GetTimeStamp() ) );
			messages.Add( lapMesg );

			if ( session.HasProtocolPlan && protocolData != null &&
			     session.CheckProtcolPlanType( ProtocolPlanType.StepTest ) ) {
				var workoutSteps = new List<WorkoutStepMesg>();

				// Assume speed or if indeterminate, speed is the target
				var targetType = WktStepTarget.Speed;
				// Any intensity type other than Power falls back to a speed target.
				if ( protocolData.IntensityType == ProtocolIntensityType.Wattage ) {
					targetType = WktStepTarget.Power;
				}

				foreach ( var actualStep in protocolData.Steps ) {
					// Steps with an invalid duration are skipped without taking an index, so
					// message indices stay contiguous.
					if ( !actualStep.IsDurationValid() ) {
						continue;
					}

					// Better in FIT to just setup a power target with the watt value instead of a percentage target:
					// creates more expected behavior for specialized smart trainers.
					// Create a warmup step as necessary
					var intensity = Intensity.Active;
					if ( actualStep.PhaseType == ProtocolPhaseType.CoolDown ) {
						intensity = Intensity.Cooldown;
					} else if ( actualStep.PhaseType == ProtocolPhaseType.WarmUp ) {
						intensity = Intensity.Warmup;
					}

					// Create a target step if we have a target: repeat step is not as well supported:
					// OwnZones does not calculate duration of steps surrounding them
					if ( targetType == WktStepTarget.Power ) {
						// The message index is the number of steps already added, so indices start
						// at 0 with no gaps.
						workoutSteps.Add( CreateWorkoutStep( workoutSteps.Count,
							intensity,
							WktStepDuration.Time,
							( uint )actualStep.Duration.TotalMilliseconds,
							targetType,
							0,
							1000 + ( uint )actualStep.Value,
							1000 + ( uint )actualStep.Value ) );
					} else if ( targetType == WktStepTarget.Speed ) {
						var newSpeed = actualStep.Value;
						if ( protocolData.StepIntensityUnits == MeasurementUnit.MilesPerHour ) {
							newSpeed = MeasurementUnitConverter.Mile.ToKilometer( newSpeed );
						}

						// now normalized in KPH
						newSpeed = MeasurementUnitConverter.Kilometer.PerHourToMetersPerSecond( newSpeed );

						// Speed target in mm/s
						workoutSteps.Add( CreateWorkoutStep( workoutSteps.Count,
							intensity,
							WktStepDuration.Time,
							( uint )actualStep.Duration.TotalMilliseconds,
							targetType,
							0,
							( uint )( 1000f * newSpeed ),
							( uint )( 1000f * newSpeed ) ) );
					}
				}

				var workout = new WorkoutMesg();
				workout.SetWktName( $"{session.ProtocolPlan.Type.DisplayName()}" );
				workout.SetSport( Sport.Generic );
				workout.SetSubSport( SubSport.Generic );
				// This must match the number of step messages added below.
				workout.SetNumValidSteps( ( ushort )workoutSteps.Count );
				messages.Add( workout );

				messages.AddRange( workoutSteps );
			}

			return messages;
		}

		private static WorkoutStepMesg CreateWorkoutStep( int messageIndex,
			Intensity intensity = Intensity.Active,
			WktStepDuration durationType = WktStepDuration.Open,
			uint? durationValue = null,
			WktStepTarget targetType = WktStepTarget.Open,
			uint targetValue = 0,
			uint? customTargetValueLow = null,
			uint? customTargetValueHigh = null ) {
			// Returns null for an Invalid duration type. Callers here always pass Time.
			if ( durationType == WktStepDuration.Invalid ) {
				return null;
			}

			var workoutStepMesg = new WorkoutStepMesg();

			workoutStepMesg.SetMessageIndex( ( ushort )messageIndex );
			workoutStepMesg.SetIntensity( intensity );

			workoutStepMesg.SetDurationType( durationType );
			// value required for times in particular
			if ( durationValue != null ) {
				workoutStepMesg.SetDurationValue( durationValue );
			}

			// When both custom bounds are given, the step uses a custom range and the target value
			// is cleared to 0. Otherwise the single target value is used and both bounds are
			// zeroed.
			if ( targetType != WktStepTarget.Invalid && customTargetValueLow != null && customTargetValueHigh != null ) {
				workoutStepMesg.SetTargetType( targetType );
				workoutStepMesg.SetTargetValue( 0 );
				workoutStepMesg.SetCustomTargetValueLow( customTargetValueLow );
				workoutStepMesg.SetCustomTargetValueHigh( customTargetValueHigh );
			} else if ( targetType != WktStepTarget.Invalid ) {
				workoutStepMesg.SetTargetType( targetType );
				workoutStepMesg.SetTargetValue( targetValue );
				workoutStepMesg.SetCustomTargetValueLow( 0 );
				workoutStepMesg.SetCustomTargetValueHigh( 0 );
			}

			return workoutStepMesg;
		}

		private List<Mesg> CreateSessionRecords( IMeasurementSession session ) {
			var messages = new List<Mesg>();

			var startTime = SessionStartTime( session );
			var endTime = SessionEndTime( session );
			var now = endTime;

			EventMesg eventMesg = new EventMesg();
			// The stop event goes at session end, after all records, to close the timer started
			// before the first record.
			eventMesg.SetTimestamp( endTime );
			eventMesg.SetEvent( Event.Timer );
			eventMesg.SetEventType( EventType.StopAll );
			messages.Add( eventMesg );

			var mesg = new SessionMesg();
			// Important fields to specify for OwnZones processing
			mesg.SetMessageIndex( 0 );
			mesg.SetTimestamp( now );
			mesg.SetStartTime( startTime );
			mesg.SetTotalElapsedTime( ( float )( endTime.GetTimeStamp() - startTime.GetTimeStamp() ) );
			mesg.SetTotalTimerTime( ( float )( endTime.GetTimeStamp() - startTime.GetTimeStamp() ) );
			mesg.SetSport( Sport.Generic );
			mesg.SetSubSport( SubSport.Generic );
			mesg.SetFirstLapIndex( 0 );
			// One lap starting at index 0, matching the single LapMesg written with workout
			// records.
			mesg.SetNumLaps( 1 );

			messages.Add( mesg );

			return messages;
		}

		private IEnumerable<IMeasurementData> ValidMeasurments( IEnumerable<IMeasurementData> measurements ) {
			return measurements.Where( x => x.HasData() && IsMeasurmentSupported( x.MeasurementIdentifier ) );
		}

		private int MeasurementOrder( IMeasurementData data ) {
			switch ( data.MeasurementType ) {
				case MeasurementType.HeartRate:
					return 1;
				case MeasurementType.Speed:
					return 2;
				case MeasurementType.CyclingPower:
					return 3;
				case MeasurementType.Cadence:
					return 4;
				case MeasurementType.TidalVolume:
					return 5;
				case MeasurementType.RespiratoryFrequency:
					return 6;
				case MeasurementType.FractionOfExpiredOxygen:
					return 7;
				case MeasurementType.OxygenConsumptionByWeight:
					return 8;
				case MeasurementType.SmO2:
					return 9;
				case MeasurementType.THb:
					return 10;
				case MeasurementType.TSI:
					return 11;
				case MeasurementType.HbDiff:
					return 12;
				case MeasurementType.MuscleState:
					return 13;
				case MeasurementType.BodyTemperature:
					return 14;
				case MeasurementType.SkinTemperature:
					return 15;
				case MeasurementType.CoreHSI:
					return 16;
				default:
					// Types without an explicit rank sort after the listed ones, ordered by their
					// enum value.
					return 16 + ( int )data.MeasurementType;
			}
		}

		private bool IsMeasurmentSupported( MeasurementIdentifier identifier ) {
			switch ( identifier.Type ) {
				case MeasurementType.RespiratoryFrequency:
				case MeasurementType.TidalVolume:
				case MeasurementType.OxygenConsumptionByWeight:
				case MeasurementType.FractionOfExpiredOxygen:
				case MeasurementType.HeartRate:
				case MeasurementType.Cadence:
				case MeasurementType.Speed:
				case MeasurementType.CyclingPower:
					// Native-field types and respiratory values are accepted only on the default
					// channel. Near-infrared and temperature types are accepted on any channel.
					return identifier.Channel == MeasurementChannel.Default;
				case MeasurementType.SmO2:
				case MeasurementType.THb:
				case MeasurementType.TSI:
				case MeasurementType.HbDiff:
				case MeasurementType.MuscleState:
				case MeasurementType.BodyTemperature:
				case MeasurementType.SkinTemperature:
					return true;
				default:
					return false;
			}
		}

		private string GetMeasurementFieldName( MeasurementIdentifier identifier ) {
			string suffix = "";
			if ( identifier.Channel != MeasurementChannel.Default ) {
				// Channels are numbered from 1 in names. Channel value 0 becomes "_1" unless it is
				// the default channel.
				suffix = "_" + ( ( ( int )identifier.Channel ) + 1 );
			}

			switch ( identifier.Type ) {
				case MeasurementType.OxygenConsumptionByWeight:
					return "vo2";
				case MeasurementType.RespiratoryFrequency:
					return "respiratory_freq";
				case MeasurementType.TidalVolume:
					return "tidal_volume";
				case MeasurementType.FractionOfExpiredOxygen:
					return "feo2";
				case MeasurementType.SmO2:
					return "smo2" + suffix;
				case MeasurementType.THb:
					return "thb" + suffix;
				case MeasurementType.TSI:
					return "tsi" + suffix;
				case MeasurementType.HbDiff:
					return "hbdiff" + suffix;
				case MeasurementType.MuscleState:
					return "muscle_state" + suffix;
				case MeasurementType.BodyTemperature:
					return "body_temp" + suffix;
				case MeasurementType.SkinTemperature:
					return "skin_temp" + suffix;
				default:
					// Fallback name is the lowercase short display name with spaces replaced by
					// underscores.
					return identifier.Type.ShortDisplayName().ToLowerInvariant().Replace( " ", "_" );
			}
		}

		private string GetMeasurementFieldUnitsName( MeasurementIdentifier identifier ) {
			switch ( identifier.Type ) {
				case MeasurementType.OxygenConsumptionByWeight:
					return "mL/kg/min";
				case MeasurementType.RespiratoryFrequency:
					return "bpm";
				case MeasurementType.TidalVolume:
					return "L";
				case MeasurementType.FractionOfExpiredOxygen:
					return "%";
				case MeasurementType.SmO2:
					return "%";
				case MeasurementType.THb:
					return "THb";
				case MeasurementType.TSI:
					return "%";
				case MeasurementType.HbDiff:
					return "THb";
				case MeasurementType.MuscleState:
					return "State";
				default:
					return identifier.Type.DefaultUnits().GetShortLabel();
			}
		}
	}
}
