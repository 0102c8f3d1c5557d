/*
 * Describes one entry in a session's log: its record type, time, detail text and numeric value.
 */
using System;

namespace CYMENIA.Common.Data
{
    public interface IMeasurementRecord
    {
        MeasurementRecordType Type { get; }
        TimeSpan Time { get; }
        string Detail { get; }
        double Value { get; }
    }
}
