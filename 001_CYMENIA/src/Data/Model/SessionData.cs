/*
 * Holds the recorded contents of one session: measurement series keyed by channel and type, an
 * event log kept in time order, protocol data points, protocol state and elapsed time. Incoming
 * data enters through SampleData, SampleLog or SampleError, and SampleProtocolData. Each of these
 * takes the _sync lock and records a change tag through MarkModified. The _measurements list and
 * the _measurementsByType dictionary hold the same MeasurementData objects, and every path that
 * creates a series adds it to both. The full constructor loads stored state, then calls
 * ClearModified, so a freshly loaded session starts unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Util;
using CYMENIA.Common;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.IO.Devices;
using CYMENIA.Data.Protocols;

namespace CYMENIA.Data.Model
{
	public class SessionData : BaseSyncEntity, IEquatable<SessionData>
	{
		#region Member Variables

		/// <summary>
		/// Series in the order they were first created. It is indexed by _measurementsByType, so
		/// any change to one collection must be mirrored in the other.
		/// </summary>
		private readonly List<MeasurementData> _measurements;
		private readonly List<SessionLogItem> _logItems;
		private		readonly List<ProtocolDataPoint>  _protocolData;
		/// <summary>
		/// Replaced only by CopyValuesFrom. Otherwise it is the object passed to the constructor.
		/// </summary>
		private		ProtocolStateData _protocolStateData;

		private TimeSpan _elapsedTime;

		/// <summary>
		/// Maps each identifier to the same object held in _measurements. Add throws on a duplicate
		/// key, so each identifier can have at most one series.
		/// </summary>
		private readonly Dictionary<MeasurementIdentifier, MeasurementData> _measurementsByType;

		/// <summary>
		/// Guards the sampling, lookup and protocol methods. The collection getters hand out the
		/// underlying lists without taking it.
		/// </summary>
		private readonly object _sync = new object();

		#endregion

		/// <summary>
		/// Starts an empty, undeleted session at version ZERO, with pre-sized lists, a new
		/// ProtocolStateData and zero elapsed time.
		/// </summary>
		public SessionData(string organizationIdentification, string athleteIdentification, string sessionIdentification )
			: this(false, organizationIdentification, athleteIdentification, sessionIdentification, SyncEntityVersion.ZERO,  
						new List<MeasurementData>(1024), new List<SessionLogItem>(1024), new List<ProtocolDataPoint>(128),
						new ProtocolStateData(),
						TimeSpan.Zero)
				{ 	}


		public SessionData(bool isDeleted, string organizationIdentification, string athleteIdentification, string sessionIdentification, 
								SyncEntityVersion version, 
							IEnumerable<MeasurementData> measurements, IEnumerable<SessionLogItem> logItems,  
							IEnumerable<ProtocolDataPoint> protocolData, 
							ProtocolStateData protocolStateData,
							TimeSpan elapsedTime)
			: base( sessionIdentification, version)
		{
			OrganizationId = organizationIdentification;
			AthleteId = athleteIdentification;

			_elapsedTime = elapsedTime;

			// ToList gives the session its own lists, so later changes to the caller's sequences
			// do not reach it. A null sequence here throws.
			_measurements = measurements.ToList();
			_logItems = logItems.ToList();
			_protocolData = protocolData.ToList();
			_protocolStateData = protocolStateData;


			_measurementsByType = new Dictionary<MeasurementIdentifier, MeasurementData>(32);

			if (_measurements != null && _measurements.Count > 0) {
				foreach (MeasurementData data in _measurements) {
					// Stored data holding two series with the same identifier would make Add throw
					// ArgumentException and fail the load.
					_measurementsByType.Add(data.MeasurementIdentifier, data);
				}
			}

			// Do these last, so they won't be marked as modified.
			if (isDeleted) {
				MarkDeleted();			
			}

			ClearModified();
		}

		public string OrganizationId { get; }

		public string AthleteId { get; }

		public TimeSpan ElapsedTime {
			get
			{
				return _elapsedTime;
			}
			// Assigning the value it already holds leaves the entity unmarked. Only a real change
			// adds the ElapsedTime tag.
			internal set {
				if (_elapsedTime != value) {
					_elapsedTime = value;
					MarkModified("ElapsedTime");
				}
			}
		}

		/// <summary>
		/// Counts series, not samples. A series created by GetMeasurementsData but never filled
		/// raises Count even though IsEmpty stays true.
		/// </summary>
		public int Count {
			get { return _measurements.Count; }
		}

		public bool IsEmpty {
			get {
				// True when no series holds a sample, including when there are no series at all.
				return !_measurements.Any( x => x.Count > 0 );
			}
		}

		/// <summary>
		/// Local wall-clock time of the latest SampleData call from either overload. The
		/// constructor does not set it, so it starts at default(DateTime).
		/// </summary>
		public DateTime LastSampleTime { get; internal set; }

		public IEnumerable<SessionLogItem> LogData {
			get {
				return _logItems;
			}
		}

		public ProtocolStateData ProtocolStateData {
			get{
				return _protocolStateData; 
			}
		}

		/// <summary>
		/// Returns the list itself, not a copy.
		/// </summary>
		public IList<ProtocolDataPoint> ProtocolData {
			get
			{
				return _protocolData;
			}
		}

		public IEnumerable<MeasurementData> Measurements {
			get {
				return _measurements;
			}
		}

		public IEnumerable<MeasurementData> GetMeasurements() {
			return _measurements;
		}

		#region Public Methods

		/// <summary>
		/// Logs the error with the error code as the numeric value and the device name as the
		/// detail.
		/// </summary>
		public void SampleError(DeviceError value) {
			SampleLog(new SessionLogItem(value.Time, MeasurementRecordType.DeviceError, value.ErrorCode, value.DeviceName));
		}

		public void SampleLog(SessionLogItem value) {
			if (value == null) {
				return ;
			}

			lock (_sync) {
				// A longer detail is trimmed and truncated to this length in a new item, so the
				// caller's item is left as it was.
				int MAX_DETAIL_LENGTH = 128;

				if (value.Detail != null && value.Detail.Length > MAX_DETAIL_LENGTH) {
					value = new SessionLogItem(value.Time, value.Type, value.Value, value.Detail.Trim().Truncate(MAX_DETAIL_LENGTH));
				}

				// Keeps the log sorted by Time. An item in order is simply appended, and only one
				// older than the current last item triggers a full sort. Example: last item at 10
				// s, new item at 8 s, so the item is appended and the list is sorted, ending 8 s,
				// 10 s.
				bool needSort = false;
				var lastItem = _logItems.LastOrDefault();

				if (lastItem != null) {
					needSort = (value.Time < lastItem.Time);
				}

				_logItems.Add(value);
				if (needSort) {
					_logItems.Sort(SessionLogItem.TimeComparer);
				}

				MarkModified("Log");
			}
		}

		/// <summary>
		/// Adds one sample at the given session time, creating the series for value.Id the first
		/// time that identifier appears.
		/// </summary>
		public void SampleData( string deviceIdentifier, TimeSpan time, MeasurementValue value ) {

			lock( _sync ) {
				MeasurementData measurements = null;

				if (!_measurementsByType.TryGetValue(value.Id, out measurements)) {
					measurements = new MeasurementData(value.Channel, value.Type);
					_measurements.Add(measurements);
					_measurementsByType.Add(value.Id, measurements);
				}

				// The first point of a series is always stored. Later points closer than
				// MEASUREMENT_MINIMUM_TIME_INTERVAL to the series' last point are dropped.
				// Example, if the minimum were 1 s: points at 0 s and 1.2 s are kept, and a point
				// at 0.4 s is dropped.
				var sampleData = new MeasurementDataPoint(time, value.Value, true);
				if (measurements.Count > 0) {
					MeasurementDataPoint lastSampleData = measurements.Last();

					if ((time - lastSampleData.Time) >= SessionConstants.MEASUREMENT_MINIMUM_TIME_INTERVAL) {
						measurements.Add(sampleData);
					}
				} else {
					measurements.Add(sampleData);
				}

				// Runs even when the point above was dropped, as do MarkModified and the
				// LastSampleTime update.
				SampleDeviceIdentifier( measurements, deviceIdentifier, value.Type );

				MarkModified("Data");
				this.LastSampleTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Applies the same rules as the single-value overload, but every value shares batch.Time.
		/// The whole batch is handled under one lock with a single Data tag.
		/// </summary>
		public void SampleData( string deviceIdentifier, MeasurementValueBatch batch ) {

			lock( _sync ) {
				foreach( MeasurementValue value in batch.Items ) {
					MeasurementData measurements = null;

					if (!_measurementsByType.TryGetValue(value.Id, out measurements)) {
						measurements = new MeasurementData(value.Channel, value.Type);
						_measurements.Add(measurements);
						_measurementsByType.Add(value.Id, measurements);
					}

					// Spacing is checked per series, so within one batch some values can be stored
					// while others are dropped.
					var sampleData = new MeasurementDataPoint(batch.Time, value.Value, true);
					if (measurements.Count > 0) {
						MeasurementDataPoint lastSampleData = measurements.Last();

						if ((batch.Time - lastSampleData.Time) >= SessionConstants.MEASUREMENT_MINIMUM_TIME_INTERVAL) {
							measurements.Add(sampleData);
						}
					} else {
						measurements.Add(sampleData);
					}

					SampleDeviceIdentifier( measurements, deviceIdentifier, value.Type );
				}

				MarkModified("Data");
				this.LastSampleTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Only a non-blank device id is recorded on the series. A blank one is logged as a
		/// warning, except for the two breathing measurement types, where it passes silently.
		/// </summary>
		private void SampleDeviceIdentifier( MeasurementData data, string deviceIdentifier, MeasurementType type ) {
			if (string.IsNullOrWhiteSpace(deviceIdentifier)) {
				if ((type != MeasurementType.Ventilation)
					&& (type != MeasurementType.RespiratoryFrequency)) {

					Log.Warning( "Sample Data without device Identifier: " + type.ToString() );
				}
			} else {
				data.AddDeviceIdentifier( deviceIdentifier );
			}
		}

		/// <summary>
		/// Appends a protocol point unless it equals the current last point. A repeated identical
		/// report therefore adds nothing, but an equal point that is not adjacent is still stored.
		/// </summary>
		public	void SampleProtocolData(string phaseId, ProtocolPhaseType phaseType,  TimeSpan time, float value, 
										int stepNumber, ProtocolStepType stepType, TimeSpan expectedDuration, float inclineValue = 0f) {
			lock (_sync) {
				var sample = new ProtocolDataPoint(phaseId, phaseType, time, value, stepNumber, stepType, expectedDuration, inclineValue);

				var lastSample = _protocolData.LastOrDefault();
				if (lastSample != null && lastSample.Equals(sample)) {
					return;
				}
				
				_protocolData.Add(sample);
				MarkModified("ProtocolData");
			}
		}

		/// <summary>
		/// Removes and returns the newest protocol point. On an empty list it returns null and
		/// marks nothing.
		/// </summary>
		public	ProtocolDataPoint	RemoveLastProtocolData() {
			lock (_sync) {
				var lastSample = _protocolData.LastOrDefault();
				if (lastSample != null) {
					_protocolData.RemoveAt(_protocolData.Count - 1);
					MarkModified("ProtocolData");
				}
				return lastSample;
			}
		}

		/// <summary>
		/// Looks up the default channel only. Series on other channels need the identifier
		/// overload.
		/// </summary>
		public MeasurementData GetMeasurementsData( MeasurementType measurementType ) {
			return GetMeasurementsData(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
		}

		/// <summary>
		/// Get-or-create: a missing series is created empty and registered in both collections. The
		/// lookup therefore raises Count, but it does not call MarkModified.
		/// </summary>
		public MeasurementData GetMeasurementsData( MeasurementIdentifier measurementId ) {
			lock( _sync ) {

				MeasurementData measurements = null;

				if (!_measurementsByType.TryGetValue(measurementId, out measurements)) {
					measurements = new MeasurementData(measurementId.Channel, measurementId.Type);
					_measurements.Add(measurements);
					_measurementsByType.Add(measurementId, measurements);
				}

				return measurements;
			}
		}

		public bool ContainsMeasurementData(MeasurementType measurementType)
		{
			return ContainsMeasurementData(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
		}

		/// <summary>
		/// Unlike GetMeasurementsData, this never creates a series, and an existing series with no
		/// points counts as absent.
		/// </summary>
		public bool ContainsMeasurementData(MeasurementIdentifier measurementId)
		{
			lock (_sync)
			{
				MeasurementData measurements = null;

				if (_measurementsByType.TryGetValue(measurementId, out measurements))
				{
					return measurements.Count > 0;
				}

				return false;
			}
		}

		/// <summary>
		/// Replaces contents with copies of the other session's values. Identification,
		/// organization and athlete ids stay as they were.
		/// </summary>
		public void CopyValuesFrom( SessionData other ) {
			_elapsedTime = other.ElapsedTime;

			// When the other session has no protocol state, this session keeps its current state.
			if (other.ProtocolStateData != null) {
				_protocolStateData = new ProtocolStateData(other.ProtocolStateData);
			}

			_protocolData.Clear();
			foreach (var phase in other.ProtocolData) {
				_protocolData.Add(new ProtocolDataPoint(phase));
			}

			_logItems.Clear();
			foreach (var item in other.LogData) {
				_logItems.Add(new SessionLogItem(item));
			}

			_measurements.Clear();
			foreach (var data in other.GetMeasurements()) {
				_measurements.Add(data.CreateCopy());
			}

			// Rebuilt from the copied series so that the index points at the new objects, not at
			// the other session's.
			_measurementsByType.Clear();
			if (_measurements != null && _measurements.Count > 0) {
				foreach (MeasurementData data in _measurements) {
					_measurementsByType.Add(data.MeasurementIdentifier, data);
				}
			}

			MarkModified("Copy");
		}

		#endregion

		#region Equality

		/// <summary>
		/// Compares the base entity, owner ids, protocol state and the three sequences in order.
		/// ElapsedTime and LastSampleTime are not compared.
		/// </summary>
		public bool Equals( SessionData other ) {
			return base.Equals( other ) && string.Equals( OrganizationId, other.OrganizationId )
					 && string.Equals( AthleteId, other.AthleteId )
					 && Equals(_protocolStateData, other._protocolStateData)
					 && _protocolData.SafeSequenceEqual( other._protocolData )
					 && _measurements.SafeSequenceEqual( other._measurements ) 
					 && _logItems.SafeSequenceEqual( other._logItems );
		}

		public override bool Equals( object obj ) {
			if (obj == null) {
				return false;
			}

			if (ReferenceEquals( this, obj )) {
				return true;
			}

			return Equals( obj as SessionData );
		}

		/// <summary>
		/// Hashes only the base value and the two owner ids, which are a subset of what Equals
		/// checks.
		/// </summary>
		public override int GetHashCode() {
			return	HashCode.Combine( base.GetHashCode(), OrganizationId, AthleteId );
		}

		#endregion

	}
}
