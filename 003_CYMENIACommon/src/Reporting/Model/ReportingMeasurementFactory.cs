/*
 * Creates report-side measurement series that keep their own copies of the supplied points and
 * device identifiers, plus plain data points and default protocol data points. Both Create
 * overloads end in ReportingMeasurementData, whose members all read from its Points list for
 * indexing, bounds-checked lookup, LINQ queries and enumeration.
 */
using System.Collections.Generic;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Reporting.Model
{
    public class ReportingMeasurementFactory : IMeasurementFactory
    {
        /// <summary>
        /// In-memory series backed by mutable lists; Points and DeviceIdentifiers have public
        /// setters, so either can be replaced after construction.
        /// </summary>
        private class ReportingMeasurementData : IMeasurementData
        {
            public ReportingMeasurementData(MeasurementIdentifier id, MeasurementUnit units,
                                            IEnumerable<MeasurementDataPoint> points = null,
                                            IEnumerable<string> deviceIdentifiers = null)
            {
                MeasurementIdentifier = id;
                MeasurementUnit = units;
                // Points already holds an empty list from its initializer, which runs before this
                // body, so copied points are appended to it; a null argument leaves the series
                // empty.
                if (points != null)
                {
                    foreach (MeasurementDataPoint p in points)
                    {
                        // Each point is rebuilt from its time, value and real flag, so the series
                        // stores new points rather than the caller's.
                        Points.Add(new MeasurementDataPoint(p.Time, p.Value, p.IsReal));
                    }
                }
                if (deviceIdentifiers != null)
                {
                    // A null argument keeps the empty default list; otherwise the identifiers are
                    // copied into a new list.
                    DeviceIdentifiers = new List<string>(deviceIdentifiers);
                }
            }
            public IEnumerable<string> DeviceIdentifiers { get; set; } = new List<string>();
            public IList<MeasurementDataPoint> Points { get; set; } = new List<MeasurementDataPoint>();
            public MeasurementIdentifier MeasurementIdentifier { get; }
            public MeasurementType MeasurementType => MeasurementIdentifier.Type;
            public MeasurementChannel MeasurementChannel => MeasurementIdentifier.Channel;
            public MeasurementUnit MeasurementUnit { get; }
            /// <summary>
            /// Null-checked because Points has a public setter; with Points set to null the series
            /// reports empty and Count 0.
            /// </summary>
            public bool IsEmpty => Points == null || !(Points.Count > 0);
            public int Count => Points == null ? 0 : Points.Count;

            public MeasurementDataPoint GetAt(int index)
            {
                // Range checking is left to the list indexer.
                return Points[index];
            }
            /// <summary>
            /// Rejects negative and too-large indexes without throwing, setting point to
            /// MeasurementDataPoint.Zero; with 3 points, index 3 returns false.
            /// </summary>
            public bool TryGetAt(int index, out MeasurementDataPoint point)
            {
                if (index < Points.Count && index >= 0)
                {
                    point = Points[index];
                    return true;
                }
                else
                {
                    point = MeasurementDataPoint.Zero;
                    return false;
                }
            }
            /// <summary>
            /// Wraps the in-memory list, so queries run as LINQ to Objects over the points present
            /// when enumerated.
            /// </summary>
            public System.Linq.IQueryable<MeasurementDataPoint> AsQueryable()
            {
                return System.Linq.Queryable.AsQueryable(Points);
            }
            /// <summary>
            /// Returns the type's default value when there are no points.
            /// </summary>
            public MeasurementDataPoint LastOrDefault()
            {
                return System.Linq.Enumerable.LastOrDefault(Points);
            }

            public IEnumerator<MeasurementDataPoint> GetEnumerator()
            {
                return Points.GetEnumerator();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Points.GetEnumerator();
            }
        }

        public IMeasurementData Create(MeasurementType type,
                                       MeasurementChannel channel,
                                       MeasurementUnit units,
                                       IEnumerable<MeasurementDataPoint> points = null,
                                       IEnumerable<string> deviceIdentifiers = null)
        {
            // MeasurementIdentifier.Create takes channel before type, the reverse of this method's
            // parameter order.
            return Create(MeasurementIdentifier.Create(channel, type),
                          units,
                          points,
                          deviceIdentifiers);
        }

        public IMeasurementData Create(MeasurementIdentifier id, 
                                       MeasurementUnit units,
                                       IEnumerable<MeasurementDataPoint> points = null,
                                       IEnumerable<string> deviceIdentifiers = null)
        {
            return new ReportingMeasurementData(id, units, points, deviceIdentifiers);
        }

        public MeasurementDataPoint CreateDataPoint(System.TimeSpan time, float value, bool isReal)
        {
            return new MeasurementDataPoint(time, value, isReal);
        }

        /// <summary>
        /// Arguments pass unchanged, in the same order, to DefaultProtocolDataPoint; nothing is
        /// validated here.
        /// </summary>
        public IProtocolDataPoint CreateProtocolDataPoint(
            string phaseId, 
            ProtocolPhaseType phaseType, 
            ProtocolStepType stepType, 
            System.TimeSpan expectedDuration, 
            int stepNumber, 
            System.TimeSpan time, 
            float value, 
            float inclineValue)
        {
            return new DefaultProtocolDataPoint(phaseId, phaseType, stepType, expectedDuration, stepNumber, time, value, inclineValue);
        }
    }
}
