/*
 * Holds one channel-and-type series of measurement points in a list, together with its unit and
 * the identifiers of the devices that fed it. Add appends a point and pushes it into a subject,
 * and MeasurementReceived exposes that subject as batches of up to one second or 240 points. Clear
 * and RemoveLastMeasurements shrink the list, then push MeasurementDataPoint.Posion into the same
 * stream and raise MeasurementReset. Disposing drops the subject, so later additions and resets
 * change the list without notifying anyone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.Util;

namespace CYMENIA.Data.Model
{
    public class MeasurementData : BaseDisposable, IMeasurementData, IEquatable<MeasurementData>
    {
        /// <summary>
        /// Not readonly because OnDispose sets it to null, and every use checks for null first.
        /// </summary>
        private Subject<MeasurementDataPoint> _measurementReceived;
        private readonly IList<MeasurementDataPoint> _dataPoints;
        private readonly MeasurementIdentifier _measurementIdentifier;
        private readonly MeasurementUnit _measurementUnit;

        /// <summary>
        /// Ordered list of device identifiers; the hash set beside it is consulted only by
        /// AddDeviceIdentifier.
        /// </summary>
        private readonly IList<string> _deviceIdentifiers;
        private HashSet<string> _deviceIdentifiersLookup;

        public event EventHandler MeasurementReset;

        #region Constructors

        /// <summary>
        /// Constructs a default object with the a most common set of values
        /// </summary>
        public MeasurementData() : this(MeasurementChannel.Default, MeasurementType.None, default(MeasurementUnit)) { }

        public MeasurementData(MeasurementChannel channel, MeasurementType type) : 
            this(channel, type, type.DefaultUnits())
        { }

        public MeasurementData(MeasurementChannel channel, MeasurementType type, MeasurementUnit unit) :
            this(channel, type, unit, new List<MeasurementDataPoint>(512), new List<string>(4)) { }

        /// <summary>
        /// The given lists are stored as they are, not copied, so the caller and this object share
        /// them; the lookup set starts empty even when deviceIdentifiers already holds entries.
        /// </summary>
        public MeasurementData(MeasurementChannel channel, MeasurementType type, MeasurementUnit unit,
            IList<MeasurementDataPoint> points, IList<string> deviceIdentifiers)
        {
            _measurementReceived = new Subject<MeasurementDataPoint>();

            _measurementIdentifier = MeasurementIdentifier.Create(channel, type);
            _measurementUnit = unit;
            _dataPoints = points;
            _deviceIdentifiers = deviceIdentifiers;
            _deviceIdentifiersLookup = new HashSet<string>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each read builds a new Buffer pipeline on the subject: a batch is emitted after one
        /// second or once 240 points arrive, whichever comes first, and the Where drops empty
        /// one-second windows. After disposal a fresh subject that nothing feeds is returned, so
        /// that observable never emits.
        /// </summary>
        public IObservable<IEnumerable<MeasurementDataPoint>> MeasurementReceived 
        {
            get
            {
                if(_measurementReceived == null)
                {
                    return new Subject<IEnumerable<MeasurementDataPoint>>().AsObservable();
                }
                return _measurementReceived.Buffer(TimeSpan.FromSeconds(1), 240).Where((a) => a.Any()); // buffer for a second or until 240 points
            }
        }

        public MeasurementIdentifier MeasurementIdentifier => _measurementIdentifier;

        public MeasurementType MeasurementType => _measurementIdentifier.Type;

        public MeasurementChannel MeasurementChannel => _measurementIdentifier.Channel;

        public MeasurementUnit MeasurementUnit => _measurementUnit;

        public int Count => _dataPoints.Count;

        public IEnumerable<string> DeviceIdentifiers => _deviceIdentifiers;

        public bool IsEmpty => _dataPoints.Count == 0;

        #endregion

        #region Enumeration
        public IEnumerator<MeasurementDataPoint> GetEnumerator()
        {
            return _dataPoints.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dataPoints.GetEnumerator();
        }

        public IQueryable<MeasurementDataPoint> AsQueryable()
        {
            return _dataPoints.AsQueryable();
        }

        #endregion

        /// <summary>
        /// The point is stored before it is published, so a subscriber that reads Count or
        /// enumerates already finds it in the list.
        /// </summary>
        public void Add(MeasurementDataPoint item)
        {
            _dataPoints.Add(item);

            _measurementReceived?.OnNext(item);
        }

        /// <summary>
        /// The Posion point enters the stream before MeasurementReset fires, so buffered
        /// subscribers receive it in a batch as well as getting the event.
        /// </summary>
        public void Clear()
        {
            _dataPoints.Clear();

            _measurementReceived?.OnNext(MeasurementDataPoint.Posion);
            MeasurementReset?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Walks back from the end and removes points whose Time is at or after until, stopping at
        /// the first earlier one: with times 1, 2, 3, 4 s and until 3 s, the 4 s and 3 s points go
        /// and 1 s and 2 s stay. Only the trailing run is cut, and both notifications fire even
        /// when nothing was removed or the list was empty.
        /// </summary>
        public void RemoveLastMeasurements(TimeSpan until)
        {
            int ix = _dataPoints.Count - 1;
            while (ix >= 0 && _dataPoints[ix].Time >= until)
            {
                _dataPoints.RemoveAt(ix);
                ix = _dataPoints.Count - 1;
            }

            _measurementReceived?.OnNext(MeasurementDataPoint.Posion);
            MeasurementReset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Out-of-range indexes return MeasurementDataPoint.Default, whereas TryGetAt and
        /// LastOrDefault fall back to MeasurementDataPoint.Zero.
        /// </summary>
        public MeasurementDataPoint GetAt(int index)
        {
            if(index >= 0 && index < _dataPoints.Count)
            {
                return _dataPoints[index];
            }
            return MeasurementDataPoint.Default;
        }

        public bool TryGetAt(int index, out MeasurementDataPoint point)
        {
            if (index >= 0 && index < _dataPoints.Count)
            {
                point = _dataPoints[index];
                return true;
            }
            point = MeasurementDataPoint.Zero;
            return false;
        }

        public MeasurementDataPoint LastOrDefault()
        {
            if(_dataPoints.Count > 0)
            {
                return _dataPoints[_dataPoints.Count - 1];
            }
            return MeasurementDataPoint.Zero;
        }

        /// <summary>
        /// The list is checked as well because the set starts empty, so an identifier passed in
        /// through the constructor would otherwise be added a second time.
        /// </summary>
        public void AddDeviceIdentifier(string deviceIdentifier)
        {
            if (!_deviceIdentifiersLookup.Contains(deviceIdentifier))
            {
                _deviceIdentifiersLookup.Add(deviceIdentifier);
                if (!_deviceIdentifiers.Contains(deviceIdentifier))
                {
                    _deviceIdentifiers.Add(deviceIdentifier);
                }
            }
        }

        /// <summary>
        /// With the subject nulled, Add, Clear and RemoveLastMeasurements skip their OnNext calls
        /// and MeasurementReceived hands out an observable that never emits.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            _measurementReceived = null;
        }

        /// <summary>
        /// Creates a copy of this MeasurementData.
        /// </summary>
        /// <returns></returns>
        public MeasurementData CreateCopy()
        {
            // Fresh lists decouple the copy from this instance's point and identifier lists; the
            // copy also gets its own subject with no subscribers.
            return new MeasurementData(this.MeasurementChannel, this.MeasurementType, this.MeasurementUnit, 
                new List<MeasurementDataPoint>(this._dataPoints), new List<string>(_deviceIdentifiers));
        }

        #region Equality

        /// <summary>
        /// Unit and subscribers do not take part; points and device identifiers are compared as
        /// sequences through SafeSequenceEqual.
        /// </summary>
        public bool Equals(MeasurementData other)
        {
            if (other == null) return false;

            return other.MeasurementChannel == this.MeasurementChannel &&
                other.MeasurementType == this.MeasurementType &&
                this._dataPoints.SafeSequenceEqual(other._dataPoints) &&
                this._deviceIdentifiers.SafeSequenceEqual(other._deviceIdentifiers);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;
            return Equals(obj as MeasurementData);
        }

        /// <summary>
        /// Only channel and type are hashed, and Equals compares both, so equal objects share a
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(MeasurementChannel, MeasurementType);
        }

        #endregion Equality

    }
}
