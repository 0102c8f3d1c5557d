/*
 * Merges several measurement series into one stream of samples ordered by time, each sample tagged
 * with its series identifier. Each series gets an EnumeratorRecord in a dictionary keyed by
 * identifier, which remembers whether that series' point enumerator still has a current point, and
 * _currentTime holds the time of the last sample returned. MoveNext first returns any other points
 * that share that same time by walking on through the series list, and then picks the series whose
 * next point is earliest. Reset fills the dictionary that MoveNext reads, and the constructor
 * calls it.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.Common.Data
{
    public class MeasurementEnumerator : IEnumerator<MeasurementSample>, IDisposable
    {
        /// <summary>
        /// Collection of measurements to enumerate.
        /// </summary>
        private List<IMeasurementData> _measurements;

        /// <summary>
        /// Currently enumerated value.
        /// </summary>
        private MeasurementSample _current;

        /// <summary>
        /// Time of currently returned value.
        /// </summary>
        private TimeSpan _currentTime;

        /// <summary>
        /// Currently enumerated measurement.
        /// </summary>
        private IEnumerator<IMeasurementData> _currentMeasurement;

        /// <summary>
        /// Measurement enumerators.
        /// </summary>
        private Dictionary<MeasurementIdentifier, EnumeratorRecord> _measurementEnumerators;

        public MeasurementEnumerator(IEnumerable<IMeasurementData> measurements)
        {
            // The input is copied into a list once, so series added to the source afterwards are
            // not enumerated.
            _measurements = new List<IMeasurementData>(measurements);
            _measurementEnumerators = new Dictionary<MeasurementIdentifier, EnumeratorRecord>();
            Reset();
        }

        public MeasurementSample Current
        {
            get
            {
                return _current;
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return _current;
            }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            // Non-null only after a sample was returned; it is then left on the series that
            // produced that sample.
            if (_currentMeasurement != null)
            {
                do
                {
                    if (_currentMeasurement.Current != null)
                    {
                        var id = _currentMeasurement.Current.MeasurementIdentifier;
                        var enumeratorRecord = _measurementEnumerators[id];
                        if (enumeratorRecord.HasCurrent)
                        {
                            // Returns another point stamped exactly with the last returned time,
                            // starting at that series and moving forward in list order; returning
                            // without advancing the list lets the same series be checked again for
                            // a second point at that time.
                            if (enumeratorRecord.Current.Time == _currentTime)
                            {
                                _current = new MeasurementSample(id, enumeratorRecord.Current);
                                enumeratorRecord.MoveNext();
                                return true;
                            }
                        }
                    }
                }
                while (_currentMeasurement.MoveNext());
            }

            // Scans all series for the earliest pending point.
            _currentMeasurement = _measurements.GetEnumerator();

            TimeSpan minTime = TimeSpan.MaxValue;
            MeasurementIdentifier? minEnumerator = null;
            MeasurementDataPoint? minPoint = null;

            while (_currentMeasurement.MoveNext())
            {
                var id = _currentMeasurement.Current.MeasurementIdentifier;
                var enumerator = _measurementEnumerators[id];
                // Starts records that have no current point yet and steps past a point that is not
                // later than the last returned time; a record whose series has run out returns
                // false again and is skipped.
                if (!enumerator.HasCurrent || enumerator.Current.Time <= _currentTime)
                {
                    if (!enumerator.MoveNext())
                    {
                        continue;
                    }
                }

                // Strict comparison keeps the first series in list order on a tie, and later
                // series with the same time are returned by the draining loop on the following
                // calls. Example: A at 0 s and 1 s, B at 0 s and 2 s give A@0, B@0, A@1, B@2.
                if (enumerator.Current.Time < minTime)
                {
                    minPoint = enumerator.Current;
                    minTime = minPoint.Value.Time;
                    minEnumerator = id;
                }
            }

            if(minEnumerator != null && minPoint != null)
            {
                // Walks the list again only to leave _currentMeasurement on the chosen series,
                // where the draining loop starts on the next call.
                _currentMeasurement = _measurements.GetEnumerator();
                while (_currentMeasurement.MoveNext())
                {

                    if (_currentMeasurement.Current.MeasurementIdentifier == minEnumerator.Value)
                    {
                        _current = new MeasurementSample(minEnumerator.Value, minPoint.Value);
                        _currentTime = _current.Time;
                        // Advances past the returned point, so the record's current point is the
                        // next one not yet returned.
                        _measurementEnumerators[_current.Identifier].MoveNext();
                        return true;
                    }
                }
            }

            // Reached when no series has a pending point.
            return false;
        }

        public void Reset()
        {
            _currentTime = TimeSpan.MaxValue;
            _currentMeasurement = null;
            // Rebuilding the records gives each series a fresh point enumerator, so enumeration
            // restarts from the first points.
            _measurementEnumerators.Clear();

            foreach (var m in _measurements)
            {
                // If two series share an identifier, the later one replaces the earlier record, so
                // both list entries read the same record.
                _measurementEnumerators[m.MeasurementIdentifier] = new EnumeratorRecord(m);
            }
        }

        /// <summary>
        /// Wraps a series' point enumerator and keeps the last MoveNext result, because the plain
        /// enumerator cannot report whether Current is valid.
        /// </summary>
        private class EnumeratorRecord
        {
            private IMeasurementData _source;
            private IEnumerator<MeasurementDataPoint> _enumerator;
            private bool _lastIteration;

            public EnumeratorRecord(IMeasurementData source)
            {
                _lastIteration = false;
                _source = source;
                _enumerator = source.GetEnumerator();
            }

            public MeasurementDataPoint Current
            {
                // Only meaningful while HasCurrent is true.
                get { return _enumerator.Current; }
            }

            public bool HasCurrent
            {
                get { return _lastIteration; }
            }

            public bool MoveNext()
            {
                _lastIteration = _enumerator.MoveNext();
                return _lastIteration;
            }

            public void Reset()
            {
                _lastIteration = false;
                _enumerator.Reset();
            }
        }
    }
}
