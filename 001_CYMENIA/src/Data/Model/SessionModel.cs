/*
 * A read-only facade that pairs a session's SessionMeta with its SessionData and exposes both
 * through one object, mostly with forwarding getters. Names, times, athlete figures, plan, VO2
 * settings, system info and devices come from Meta. Protocol points, protocol state, elapsed time,
 * measurements and the log come from Data. Collections are passed through as the underlying
 * sequences, typed as the shared interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Data.Model
{
	public class SessionModel
	{
		public SessionModel(SessionMeta meta, SessionData data ) {
			Meta	=	meta;
			Data	=	data;
		}

		public SessionMeta	Meta {	get;	}
		public SessionData	Data {	get;	}


		#region Session Properties

		public string Identification {
			get {
				return Meta.Identification;
			}
		}

		public string Name {
			get {
				return Meta.Name;
			}
		}

		public string Notes {
			get {
				return Meta.Notes;
			}
		}

		public DateTimeOffset? StartTime {
			get {
				DateTime? startTime = Meta.StartTime;

				// The implicit conversion gives a UTC-kind value a zero offset and any other kind
				// the machine's local offset. The session's recorded offset is exposed separately
				// through TimeZoneOffset.
				return ( startTime == null ) ? null : (DateTimeOffset?) startTime.GetValueOrDefault();
			}
		}

		public DateTimeOffset? EndTime {
			get {
				DateTime? endTime = Meta.EndTime;
				return ( endTime == null ) ? null : (DateTimeOffset?) endTime.GetValueOrDefault();
			}
		}

		public string TimeZoneName {
			get {
				return Meta.TimeZoneName;
			}
		}

		public TimeSpan TimeZoneOffset {
			get {
				return Meta.TimeZoneOffset;
			}
		}

		public bool IsComplete {
			get {
				// Only the Complete state counts as complete. Every other state reads as false.
				return Meta.State == SessionState.Complete;
			}
		}

		/// <summary>
		/// Athlete figures come from the snapshot stored with the session, not from a live athlete
		/// record.
		/// </summary>
		public float AthleteWeight {
			get {
				return Meta.AthleteForSession.Weight;
			}
		}

		public WeightUnit AthleteWeightUnit {
			get {
				return Meta.AthleteForSession.WeightUnit;
			}
		}

		public float AthleteHeight {
			get {
				return Meta.AthleteForSession.Height;
			}
		}

		public HeightUnit AthleteHeightUnit {
			get {
				return Meta.AthleteForSession.HeightUnit;
			}
		}
										
		public bool HasProtocolPlan {
			get {
				return Meta.HasProtocolPlan;
			}
		}

		public IProtocolPlan ProtocolPlan {
			get {
				return Meta.ProtocolPlan;
			}
		}


		/// <summary>
		/// Gets the protocol data collected during the session.
		/// </summary>
		public IEnumerable<IProtocolDataPoint> ProtocolData {
			get {
				return Data.ProtocolData;
			}
		}

		public IProtocolStateData ProtocolStateData {
			get {
				return Data.ProtocolStateData;
			}
		}

		public VO2VenturiSize? VO2VenturiSize {
			get {
				return Meta.VO2VenturiSize;
			}
		}

		public VO2VolumeCorrectionMode? VO2VolumeCorrectionMode {
			get {
				return Meta.VO2VolumeCorrectionMode;
			}
		}

		public VO2MaskSize? VO2MaskSize {
			get {
				return Meta.VO2MaskSize;
			}
		}

		/// <summary>
		/// System fields are read through Meta.SystemMeta on each access.
		/// </summary>
		public string SystemAppVersion {
			get{
				return Meta.SystemMeta.AppVersion;
			}
		}

		public string SystemName {
			get {
				return Meta.SystemMeta.Name;
			}
		}

		public string SystemModel {
			get {
				return Meta.SystemMeta.Model;
			}
		}

		public string SystemPlatform {
			get {
				return Meta.SystemMeta.Platform;
			}
		}

		public string SystemPlatformVersion {
			get {
				return Meta.SystemMeta.PlatformVersion;
			}
		}

		public IEnumerable<IDeviceInfo> Devices {
			get {
				// Cast wraps the meta's dictionary Values lazily, without copying.
				return Meta.Devices.Cast<IDeviceInfo>();
			}
		}

		public TimeSpan ElapsedTime {
			get
			{
				return Data.ElapsedTime;
			}
		}


		#endregion

		
		/// <summary>
		/// Hands out SessionData's own list, not a snapshot.
		/// </summary>
		public IEnumerable<IMeasurementData> Measurements {
			get
			{
				return Data.Measurements;
			}
		}

		/// <summary>
		/// Log entries are exposed through their IMeasurementRecord interface, in time order.
		/// </summary>
		public IEnumerable<IMeasurementRecord> LogData {
			get
			{
				return Data.LogData;
			}
		}

	}
}
