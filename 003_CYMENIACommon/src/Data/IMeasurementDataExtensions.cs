/*
 * Extension methods that search and slice measurement series: they pick a non-empty series by
 * identifier, find the point nearest a time or nearest a value, find a maximum, and copy a time
 * window into a new series through a factory. The point searches walk the series in enumeration
 * order, skip points whose IsReal is false, and fall back to MeasurementDataPoint.Zero or null
 * when nothing qualifies. FindAtTime stops early once points pass its window, so it expects points
 * in ascending time order.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data
{
    public static class IMeasurementDataExtensions
    {
        public static bool HasData(this IMeasurementData data)
        {
            // Null-safe, so it can be called on a series that may be missing.
            return data != null && data.Count > 0;
        }

        public static IMeasurementData FindMeasurementsData(this IEnumerable<IMeasurementData> data, MeasurementType measurementType)
        {
            // Only the type is passed to MeasurementIdentifier.Create here, whereas
            // MeasurementDataSet passes MeasurementChannel.Default explicitly.
            return FindMeasurementsData(data, MeasurementIdentifier.Create(measurementType));
        }

        public static IMeasurementData FindMeasurementsData(this IEnumerable<IMeasurementData> data, MeasurementIdentifier measurementId)
        {
            foreach (IMeasurementData data_item in data)
            {
                // A series with the right identifier but no points is passed over, so a later
                // non-empty series with the same identifier can still be returned; null means no
                // non-empty match.
                if (data_item.MeasurementIdentifier.Equals(measurementId) && data_item.Count > 0)
                {
                    return data_item;
                }
            }
            return null;
        }

        public static MeasurementDataPoint FindAtTime(this IMeasurementData data, TimeSpan timeAt, TimeSpan tolerance)
        {
            var point = MeasurementDataPoint.Zero;

            var timeLimit = (timeAt + tolerance);
            // Find and return the closest match.
            var diff = double.MaxValue;
            foreach (var p in data)
            {
                if (p.IsReal == false)
                {
                    continue;
                }

                // Relies on ascending times: once a point is past timeAt + tolerance, no later
                // point is examined.
                if (p.Time > timeLimit)
                {
                    break;
                }

                var timeDiff = Math.Abs(timeAt.TotalSeconds - p.Time.TotalSeconds);

                // Both comparisons are strict, so a point exactly tolerance away is rejected and
                // on equal distance the earlier point is kept. Example: timeAt 10 s, tolerance 1
                // s, points at 9.2, 10.3 and 11.5 s give 10.3 s, and 11.5 s ends the loop.
                if (timeDiff < diff && timeDiff < tolerance.TotalSeconds)
                {
                    diff = timeDiff;
                    point = p;
                }
            }

            if (!point.IsReal)
            {
                return MeasurementDataPoint.Zero;
            }

            return point;
        }

        public static TimeSpan? FindTimeForValue(this IMeasurementData data, float value, TimeSpanRange? timeRange, float tolerance = 0.5f)
        {
            var point = MeasurementDataPoint.Zero;
            
            // Find and return the closest match.
            var diff = double.MaxValue;
            foreach (var p in data)
            {
                if (p.IsReal == false)
                {
                    continue;
                }

                if(timeRange != null)
                {
                    if (!timeRange.Value.Includes(p.Time))
                    {
                        continue;
                    }
                }

                var valueDiff = Math.Abs(p.Value - value);
                // Unlike FindAtTime, the tolerance is inclusive here: a point exactly tolerance
                // away still counts.
                if (valueDiff > tolerance)
                {
                    continue;
                }
                
                // Strict comparison keeps the first point found among equal distances. Example:
                // value 20, tolerance 0.5, points 19.6, 20.2 and 20.8 return the time of 20.2, and
                // 20.8 is skipped as too far.
                if (diff > valueDiff)
                {
                    diff = valueDiff;
                    point = p;
                }
            }

            if (!point.IsReal)
            {
                return null;
            }

            return point.Time;
        }

        public static MeasurementDataPoint FindMax(this IMeasurementData data, TimeSpanRange? timeRange, int skipCount = 0, bool preferNewestPoint = true)
        {
            var point = MeasurementDataPoint.Zero;
            if (data.HasData())
            {
                int count = 0;
                var max = double.MinValue;
                // Find the maximum value.
                foreach (var p in data)
                {
                    // The count grows before any filter, so skipCount drops the first points by
                    // position, including non-real and out-of-range ones.
                    count++;

                    if (count <= skipCount)
                    {
                        continue;
                    }

                    if (p.IsReal == false)
                    {
                        continue;
                    }

                    if (timeRange != null)
                    { 
                        if (!timeRange.Value.Includes(p.Time))
                        {
                            continue;
                        }
                    }

                    if (p.Value > max)
                    {
                        max = p.Value;
                        point = p;
                    }
                    else if (preferNewestPoint && MathUtil.DoubleEquals(p.Value, max) && p.Time >= point.Time)
                    { 
                        // Reached on a tie within MathUtil.DoubleEquals when preferNewestPoint is
                        // set and the point is not older, so the newest of equal maxima wins;
                        // without the flag the first one found stays.
                        max = p.Value;
                        point = p;
                    }
                }
            }
            // Stays MeasurementDataPoint.Zero when the series is null or empty, or has no real
            // point left after the skip and range filters.
            return point;
        }

        public static IMeasurementData TrimToRange(this IMeasurementData data, IMeasurementFactory factory, TimeSpanRange timeRange)
        {
            var list = new List<MeasurementDataPoint>();
            foreach (var p in data)
            {
                // There is no IsReal check here, so non-real points inside the range are copied
                // too; the source series is not modified.
                if (timeRange.Includes(p.Time))
                {
                    list.Add(p);
                }
            }

            // The new series keeps the source identifier, unit and device identifiers, and only
            // its points differ.
            return factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, list, data.DeviceIdentifiers);
        }
    }
}
