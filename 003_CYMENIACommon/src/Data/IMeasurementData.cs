using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Data
{
    /// <summary>
    /// Represents measurement data for a particular measurement, e.g. heart rate.
    ///
    /// Data is comprised of an ordered list of data where each entry represents the time delta
    /// with floating point data.
    /// </summary>
    public interface IMeasurementData : IEnumerable<MeasurementDataPoint>
    {
        /// <summary>
        /// Unique identifier for this measurement data.
        /// </summary>
        MeasurementIdentifier MeasurementIdentifier { get; }

        /// <summary>
        /// Additional type identification information for this measurement.
        /// </summary>
        MeasurementType MeasurementType { get; }

        /// <summary>
        /// The measurement channel on which this data was recorded.
        /// </summary>
        MeasurementChannel MeasurementChannel { get; }

        /// <summary>
        /// The units associated with this measurement data.
        /// </summary>
        MeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// True if there are no measurements within the dataset.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// The number of points contained within this measurement dataset.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// All of the device identification strings who've contributed data.
        /// </summary>
        IEnumerable<string> DeviceIdentifiers { get; }

        /// <summary>
        /// Returns data for a given index.
        /// Will throw an IndexOutOfRangeException if the index is out of bounds.
        /// </summary>
        MeasurementDataPoint GetAt(int index);

        /// <summary>
        /// Returns data for a given index.
        /// Returns true if the index is valid, false otherwise.
        /// Will not throw an exceptionif the index is out of bounds.
        /// </summary>
        bool TryGetAt(int index, out MeasurementDataPoint point);

        /// <summary>
        /// Creates a queryable list of the data points in the data.
        /// Useful for searching data by time stamp.
        /// </summary>
        IQueryable<MeasurementDataPoint> AsQueryable();

        /// <summary>
        /// This has the same name as the LINQ method. Calls through IMeasurementData bind to this
        /// member rather than to Enumerable.LastOrDefault, so the implementation decides the
        /// result. On empty data expect a default value; use IsEmpty or Count to tell an empty set
        /// from a real last point.
        /// </summary>
        MeasurementDataPoint LastOrDefault();
    }
}
