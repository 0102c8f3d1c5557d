/*
 * Holds the descriptive side of one session: name, notes, state, start and end times with time
 * zone, VO2 equipment settings, activity type, user-edited thresholds and maximal metrics, an
 * athlete snapshot, system info, the protocol plan and the devices used. The public and internal
 * setters and the Set methods change a field only when the new value differs, then call
 * MarkModified with a tag. The full constructor assigns fields directly and ends with
 * ClearModified. Devices sit in a dictionary keyed by identifier. CopyValuesFrom overwrites nearly
 * all values from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.Util;
using CYMENIA.Common;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.TrainingZones;

namespace CYMENIA.Data.Model
{
	/// <summary>
	/// Model for the session meta data.
	/// </summary>
    public class SessionMeta : BaseSyncEntity, IEquatable<SessionMeta>
    {
		#region Member Variables

		private string _name;
		private string _notes;
		private DateTime? _startTime;
		private DateTime? _endTime;
		private string _timeZoneName;
		private TimeSpan _timeZoneOffset;
		private SessionState _state;
		private VO2VenturiSize? _vo2VenturiSize;
		private VO2MaskSize? _vo2MaskSize;
		private VO2VolumeCorrectionMode? _vo2VolumeCorrection;
		private SessionAthlete _athleteForSession;
		private SystemMeta _systemMeta;
		private IProtocolPlan _protocolPlan;
		private ActivityType _activityType;
		private bool _summaryExcluded;
		private TrainingZoneContainer _thresholds;
		private MaximalMetricsContainer _maximal;

		#endregion

		#region Constructors for Internal Use Only

		/// <summary>
		/// Creates a Ready session, undeleted, at version ZERO. It has no start or end time, an
		/// empty name and notes, no devices or VO2 settings, and the local zone's display name and
		/// base offset.
		/// </summary>
		public SessionMeta( string organizationIdentification, SessionAthlete athlete, string sessionIdentifier, IProtocolPlan plan, SystemMeta systemMeta ) 
			: this( false, organizationIdentification, sessionIdentifier, SyncEntityVersion.ZERO, athlete, null, null, TimeZoneInfo.Local.DisplayName, TimeZoneInfo.Local.BaseUtcOffset, "", "", SessionState.Ready, plan, systemMeta, new List<DeviceMeta>(), null, null, null )
		{
		}

		#endregion		

		#region Constructors for Database / Synchronization

		/// <summary>
		/// Loads stored state. Devices are indexed by Identifier, so a later entry with the same
		/// identifier overwrites an earlier one. A null device list gives no devices.
		/// </summary>
		public SessionMeta( bool isDeleted, string organizationIdentification, string identification, SyncEntityVersion version, SessionAthlete athlete, DateTime? startTime, DateTime? endTime, string timeZoneName, TimeSpan timeZoneOffset, string name, string notes, SessionState state, IProtocolPlan plan, SystemMeta systemMeta, IList<DeviceMeta> devices, VO2VenturiSize? venturiSize, VO2VolumeCorrectionMode? volumeCorrection, VO2MaskSize? maskSize, ActivityType activityType = ActivityType.Unknown, bool summaryExcluded = false, TrainingZoneContainer thresholds = null, MaximalMetricsContainer maximal = null )	: base( identification, version )
		{
			OrganizationId		=	organizationIdentification;

			_athleteForSession	=	athlete;
			_name				=	name;
			_notes				=	notes;
			_state				=	state;
			_startTime			=	startTime;
			_endTime			=	endTime;
			_timeZoneName		=	timeZoneName;
			_timeZoneOffset		=	timeZoneOffset;
			_protocolPlan		=	plan;
			_systemMeta			=	systemMeta;
			_vo2VenturiSize		=	venturiSize;
			_vo2VolumeCorrection =	volumeCorrection;
			_vo2MaskSize		=	maskSize;
			_activityType		=	activityType;
			_summaryExcluded	=	summaryExcluded;
			_thresholds			=	thresholds;
			_maximal			=	maximal;

			_devices			=	new Dictionary<string, DeviceMeta>();
			
			if (devices != null) {
				foreach (var item in devices) {
					_devices[ item.Identifier ] = item;
				}
			}

			// Do these last, so they won't be marked as modified.
			if (isDeleted) {
				MarkDeleted();			
			}

			ClearModified();
		}

		/// <summary>
		/// The constructor body and CopyValuesFrom each assign a fresh dictionary over this initial
		/// one.
		/// </summary>
		private Dictionary<string, DeviceMeta>	_devices =	new Dictionary<string, DeviceMeta>		();

		#endregion		

		#region Property Access

		public string OrganizationId	{	get; private set;	}

		public SystemMeta SystemMeta {
			get
			{
				return _systemMeta;
			}
		}


		#region Protocol Plan Accessors

		/// <summary>
		/// Gets the protocol plan.
		/// </summary>
		public IProtocolPlan ProtocolPlan {
			get
			{
				return _protocolPlan;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has protocol plan.
		/// </summary>
		/// <value><c>true</c> if this instance has protocol plan; otherwise, <c>false</c>.</value>
		public bool HasProtocolPlan { 
			get {
				// A plan whose Type is None counts as no plan, the same as a null plan.
				return (ProtocolPlan != null && ProtocolPlan.Type != ProtocolPlanType.None);
			}
		}

		#endregion


		public SessionState State {
			get
			{
				return _state;
			}
			set {
				if (_state != value) {
					_state = value;
					MarkModified("State");
				}
			}
		}

		public string Name {
			get
			{
				return _name;
			}
			set {
				if (_name != value) {
					_name = value;
					MarkModified("Name");
				}
			}
		}
		public int NameMaxLength { get { return 128; }}

		public string Notes {
			get
			{
				return _notes;
			}
			set {
				if (_notes != value) {
					_notes = value;
					MarkModified("Notes");
				}
			}
		}
		public int NotesMaxLength { get { return Constants.Data.SESSION_NOTES_MAX_LEN; }}

        public DateTime? StartTime {
			get
			{
				return _startTime;
			}
		}
        public DateTime? EndTime {
			get 
			{
				return _endTime;
			}
		}
		public string TimeZoneName {
			get
			{
				return _timeZoneName;
			}
		}
		public TimeSpan TimeZoneOffset {
			get
			{
				return _timeZoneOffset;
			}
		}

		/// <summary>
		/// Stores the start as UTC and records the local offset in effect at that instant,
		/// replacing the base offset set at creation. Example: local 10:00 at +02:00 gives 08:00
		/// UTC and an offset of 2 h. The offset is updated only when the time itself changes, and
		/// the zone name is left as it was.
		/// </summary>
		public void SetStartTime( DateTime value ) {
			// ToUniversalTime treats a DateTime of Unspecified kind as local time.
			var time = value.ToUniversalTime();

			if (_startTime != time) {
				_startTime = time;
				_timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset( value );

				MarkModified("StartTime");
			}
		}

		/// <summary>
		/// Also stored as UTC. Unlike SetStartTime, it leaves the offset unchanged.
		/// </summary>
		public void SetEndTime( DateTime value ) {
			var time = value.ToUniversalTime();

			if (_endTime != time) {
				_endTime = time;
				MarkModified("EndTime");
			}
		}

		public VO2VenturiSize? VO2VenturiSize {
			get
			{
				return _vo2VenturiSize;
			}
			internal set {
				if (_vo2VenturiSize != value) {
					_vo2VenturiSize = value;
					MarkModified("VO2VenturiSize");
				}
			}
		}

		public VO2MaskSize? VO2MaskSize {
			get
			{
				return _vo2MaskSize;
			}
			internal set {
				if (_vo2MaskSize != value) {
					_vo2MaskSize = value;
					MarkModified("VO2MaskSize");
				}
			}
		}

		public VO2VolumeCorrectionMode? VO2VolumeCorrectionMode {
			get {
				return _vo2VolumeCorrection;
			}
			internal set {
				if (_vo2VolumeCorrection != value) {
					_vo2VolumeCorrection = value;
					MarkModified("VO2VolumeCorrectionMode");
				}
			}
		}

		/// <summary>
		/// The kind of exercise; Unknown until the user picks one.
		/// </summary>
		public ActivityType ActivityType {
			get {
				return _activityType;
			}
			set {
				if (_activityType != value) {
					_activityType = value;
					MarkModified("ActivityType");
				}
			}
		}

		/// <summary>
		/// True leaves the session out of the athlete's summary.
		/// </summary>
		public bool SummaryExcluded {
			get {
				return _summaryExcluded;
			}
			set {
				if (_summaryExcluded != value) {
					_summaryExcluded = value;
					MarkModified("SummaryExcluded");
				}
			}
		}

		/// <summary>
		/// Training zones and thresholds the user edited; null means they are computed from the
		/// measurements.
		/// </summary>
		public TrainingZoneContainer Thresholds {
			get {
				return _thresholds;
			}
			internal set {
				if (_thresholds != value) {
					_thresholds = value;
					MarkModified("Thresholds");
				}
			}
		}

		/// <summary>
		/// Maximal metrics the user edited; null means they are computed from the measurements.
		/// </summary>
		public MaximalMetricsContainer Maximal {
			get {
				return _maximal;
			}
			internal set {
				// Compares through MaximalMetricsContainerHelper.Equals, so assigning a container
				// that the helper considers equal changes nothing and marks nothing.
				if (!MaximalMetricsContainerHelper.Equals(_maximal, value)) {
					_maximal = value;
					MarkModified("Maximal");
				}
			}
		}

		public SessionAthlete AthleteForSession {
			get {
				return _athleteForSession;
			}
			set {
				// Equals is called on the current athlete, so this setter needs a non-null athlete
				// already in place.
				if (!_athleteForSession.Equals(value)) {
					_athleteForSession = value;
					MarkModified("Athlete");
				}
			}
		}

		public IEnumerable<DeviceMeta> Devices {
			get {
				return _devices.Values;
			}
		}

		#endregion

		#region Public Methods

		public void AddDeviceInformation(IDevice device) {
			// The lookup uses device.Information.ValueHash, but the entry is stored under the new
			// DeviceMeta's Identifier. The duplicate check holds only while those two values
			// match.
			if (!_devices.ContainsKey(device.Information.ValueHash)) {
				DeviceMeta information = DeviceMeta.CreateFrom(device);
				_devices.Add(information.Identifier, information);
				MarkModified("Devices");
			}
		}

		/// <summary>
		/// Refreshes only a device that is already recorded. An unknown device is ignored, and an
		/// identical snapshot marks nothing.
		/// </summary>
		public void UpdateDeviceInformation(IDevice device) {
			DeviceMeta information = null;

			if (_devices.TryGetValue(device.Information.ValueHash, out information)) {
				DeviceMeta newInformation = DeviceMeta.CreateFrom(device);

				if (!information.Equals(newInformation)) {
					_devices[information.Identifier] = newInformation;

					MarkModified("Devices");
				}
			}
		}

		/// <summary>
		/// Adds an unknown device, and replaces a known one only when the new metadata differs.
		/// </summary>
		public void UpdateDeviceInformation(DeviceMeta deviceMeta) {
			if (_devices.ContainsKey(deviceMeta.Identifier)) {
				if (!_devices[deviceMeta.Identifier].Equals(deviceMeta)) {
					_devices[deviceMeta.Identifier] = deviceMeta;
					MarkModified("Devices");
				}
			} else {
				_devices[deviceMeta.Identifier] = deviceMeta;
				MarkModified("Devices");
			}
		}

		/// <summary>
		/// Copies the other session's values into this one, keeping this session's organization and
		/// athlete identity. System info, athlete, plan, thresholds and maximal metrics are copied
		/// into new objects, but device entries are shared with the other session.
		/// </summary>
		public void CopyValuesFrom( SessionMeta other ) {
			_name				=	other.Name;
			_notes				=	other.Notes;

			// Fields are assigned directly, not through the setters, so no per-field tags are
			// raised. A single Copy tag follows at the end.
			_state				=	other.State;
			_startTime			=	other.StartTime;
			_endTime			=	other.EndTime;
			_timeZoneName		=	other.TimeZoneName;
			_timeZoneOffset		=	other.TimeZoneOffset;
			_vo2VenturiSize		=	other.VO2VenturiSize;
			_vo2VolumeCorrection =	other.VO2VolumeCorrectionMode;
			_vo2MaskSize		=	other.VO2MaskSize;
			_activityType		=	other.ActivityType;
			_summaryExcluded	=	other.SummaryExcluded;
			_thresholds			=	other.Thresholds?.Clone();
			_maximal			=	other.Maximal?.Clone();
			_systemMeta			=	new SystemMeta(other.SystemMeta);

			_devices			=	new Dictionary<string, DeviceMeta>();

			if (other.Devices != null) {
				foreach (var device in other.Devices) {
					_devices[ device.Identifier ] = device;
				}
			}

			// The new snapshot takes weight and height, with their units, from the other session's
			// athlete.
			_athleteForSession	=	new SessionAthlete( _athleteForSession.Identification, 
														other.AthleteForSession.Weight, other.AthleteForSession.WeightUnit,
														other.AthleteForSession.Height, other.AthleteForSession.HeightUnit );


			// A null plan or a plan of type None becomes null rather than being copied.
			if (other.HasProtocolPlan) {
				_protocolPlan = new DefaultProtocolPlan(other.ProtocolPlan);
			} else {
				_protocolPlan = null;
			}

			MarkModified("Copy");
		}

		#endregion

		#region Equality

		/// <summary>
		/// OrganizationId is not compared. Devices are compared pair by pair in the dictionaries'
		/// enumeration order.
		/// </summary>
		public bool Equals( SessionMeta other ) {
			return base.Equals( other ) 
					&& string.Equals(_name, other._name)
					&& string.Equals(_notes, other._notes)
					&& Equals(_startTime, other._startTime)
					&& Equals(_endTime, other._endTime)
					&& string.Equals(_timeZoneName, other._timeZoneName)
					&& TimeSpan.Equals(_timeZoneOffset, other._timeZoneOffset)
					&& _state == other._state
					&& Equals(_vo2VenturiSize, other._vo2VenturiSize)
					&& Equals(_vo2MaskSize, other._vo2MaskSize)
					&& Equals(_vo2VolumeCorrection, other._vo2VolumeCorrection)
					&& _activityType == other._activityType
					&& _summaryExcluded == other._summaryExcluded
					&& _thresholds == other._thresholds
					&& MaximalMetricsContainerHelper.Equals(_maximal, other._maximal)
					&& Equals(_athleteForSession, other._athleteForSession)
					&& Equals(_systemMeta, other._systemMeta)
					&& ProtocolPlanHelper.Equals(_protocolPlan, other._protocolPlan)
					&& _devices.SequenceEqual(other._devices);
		}


		public override bool Equals(object obj)
		{
			if (obj == null) {
				return false;
			}

			if (ReferenceEquals(this, obj)) {
				return true;
			}

			return Equals(obj as SessionMeta);
		}


		/// <summary>
		/// Hashes only the base value and Name, which are a subset of the fields Equals checks.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCode.Combine(base.GetHashCode(), Name);
		}


		#endregion


	}
}
