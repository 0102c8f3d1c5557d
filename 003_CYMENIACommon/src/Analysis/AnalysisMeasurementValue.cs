/*
 * Read-only value pairing a measurement reading with its identifier, units and time offset. The
 * data-point constructor delegates to the explicit one, so both paths set the same four
 * properties.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis
{
    /// <summary>
    /// Holds a measurement value and information about where that value
    /// came from
    /// </summary>
    public struct AnalysisMeasurementValue
    {
        /// <summary>
        /// Copies the data point's time and casts its value to double.
        /// </summary>
        public AnalysisMeasurementValue(MeasurementIdentifier id, MeasurementUnit units, MeasurementDataPoint value)
        : this(id, units, value.Time, (double)value.Value)
        {

        }

        public AnalysisMeasurementValue(MeasurementIdentifier id, MeasurementUnit units, TimeSpan time, double value)
        {
            this.Identifier = id;
            this.Units = units;
            this.Time = time;
            this.Value = value;
        }

        public MeasurementIdentifier Identifier { get; }
        public MeasurementUnit Units { get; }
        public TimeSpan Time { get; }
        public double TimeInSeconds => this.Time.TotalSeconds;
        public double Value { get; }
    }
}
