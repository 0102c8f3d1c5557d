/*
 * Holds a list of measurement series and refuses to add a second non-empty series with an
 * identifier already present. Lookups by type wrap the type in an identifier on
 * MeasurementChannel.Default, while FindAllMeasurementsData matches the type across every channel,
 * and all lookups ignore series without points. Enumeration yields every stored series, empty ones
 * included, in the order they were added. These instance methods have the same signatures as the
 * IMeasurementDataExtensions ones, so C# calls these on a MeasurementDataSet.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CYMENIA.Common.Data
{
    public class MeasurementDataSet : IEnumerable<IMeasurementData>
    {
        /// <summary>
        /// Collection of measurements.
        /// Keys are not unique as each measurement should have unique identifier MeasurementIdentifier
        /// </summary>
        private readonly List<IMeasurementData> _measurements;

        public MeasurementDataSet()
        {
            _measurements = new List<IMeasurementData>();
        }

        public void Add(IMeasurementData value)
        {
            if (value == null)
            {
                throw new InvalidOperationException("Cannot add a null value to MeasurementDataSet");
            }
            // The duplicate check goes through ContainsMeasurementData, which ignores empty
            // series, so an empty series does not block a later one with the same identifier.
            if (ContainsMeasurementData(value.MeasurementIdentifier))
            {
                throw new InvalidOperationException("MeasurementDataSet already contains IMeasurementData with identifier: " + value.MeasurementIdentifier);
            }
            _measurements.Add(value);
        }

        public void Add(IEnumerable<IMeasurementData> values)
        {
            if (values == null)
            {
                throw new InvalidOperationException("Cannot add a null value to MeasurementDataSet");
            }

            // Null items are skipped silently, but a duplicate throws midway and the items added
            // before it stay in the set.
            foreach (var value in values)
            {
                if (value != null)
                {
                    Add(value);
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                // The set is empty when it holds no series or when every series it holds has no
                // points.
                return _measurements.Count < 1 || _measurements.Find(x => x.IsEmpty == false) == null;
            }
        }

        public IMeasurementData FindMeasurementsData(MeasurementType measurementType)
        {
            return FindMeasurementsData(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
        }

        public IMeasurementData FindMeasurementsData(MeasurementType measurementType, MeasurementChannel channel)
        {
            return FindMeasurementsData(MeasurementIdentifier.Create(channel, measurementType));
        }

        public IMeasurementData FindMeasurementsData(MeasurementIdentifier measurementId)
        {
            foreach (IMeasurementData data_item in _measurements)
            {
                if (data_item.MeasurementIdentifier.Equals(measurementId) && data_item.Count > 0)
                {
                    return data_item;
                }
            }
            return null;
        }

        public IEnumerable<IMeasurementData> FindAllMeasurementsData(MeasurementType measurementType)
        {
            // Returns a new list, so later Add calls do not change a result already handed out.
            var list = new List<IMeasurementData>();
            foreach (IMeasurementData data_item in _measurements)
            {
                // Compares only the type, so series of that type on any channel are collected.
                if (data_item.MeasurementType.Equals(measurementType) && data_item.Count > 0)
                {
                    list.Add(data_item);
                }
            }
            return list;
        }

        public bool ContainsMeasurementData(MeasurementType measurementType)
        {
            return ContainsMeasurementData(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
        }

        public bool ContainsMeasurementData(MeasurementIdentifier measurementId)
        {
            foreach (IMeasurementData data_item in _measurements)
            {
                if (data_item.MeasurementIdentifier.Equals(measurementId) && data_item.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<IMeasurementData> GetEnumerator()
        {
            // Includes empty series, unlike the Find and Contains methods.
            return _measurements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _measurements.GetEnumerator();
        }

    }
}
