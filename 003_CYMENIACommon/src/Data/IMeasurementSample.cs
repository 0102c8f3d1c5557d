using CYMENIA.Common.Data.Units;
using System;

namespace CYMENIA.Common.Data
{
    /// <summary>
    /// A sample of measurement data.
    /// </summary>
    public interface IMeasurementSample
    {
        /// <summary>
        /// The data identifier for this sample.
        /// </summary>
        MeasurementIdentifier Identifier { get; }

        /// <summary>
        /// Access to the full data for the identifier.
        /// </summary>
        MeasurementDataPoint Data { get; }

        /// <summary>
        /// The unit type for this sample.
        /// </summary>
        MeasurementUnit Units { get; }

        /// <summary>
        /// A convenience property to access the time component of the data.
        /// </summary>
        TimeSpan Time { get; }

        /// <summary>
        /// A convenience property to access the data value.
        /// </summary>
        float Value { get; }
    }
}
