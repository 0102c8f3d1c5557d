/*
 * Merges several measurements into one table on a shared time axis. The columns are elapsed
 * seconds, hh:mm:ss, an optional UTC timestamp, then one column per non-empty measurement in
 * measurement-type order. Each row stands for the next distinct timestamp among all measurements,
 * found by advancing one cursor per measurement. A measurement's cell is filled only when it has a
 * point at exactly that time.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Util;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;


namespace CYMENIA.Common.Reporting.Tables
{
    public class MeasurementTableBuilder
    {
        /// <summary>
        /// Cursor over one measurement: CurrentIndex is the last point consumed, starting at -1 so
        /// that Next is the first point, and Current or Next outside the data return
        /// MeasurementDataPoint.Zero.
        /// </summary>
        private class Record
        {
            public TableColumn Column;
            public IMeasurementData Measurement;
            public int CurrentIndex;
            public int Decimals;

            public MeasurementDataPoint Current
            {
                get
                {
                    int index = CurrentIndex;
                    if (index >= 0 && index < Measurement.Count)
                        return Measurement.GetAt(index);
                    return MeasurementDataPoint.Zero;
                }
            }

            public MeasurementDataPoint Next
            {
                get
                {
                    int index = CurrentIndex + 1;
                    if (index >= 0 && index < Measurement.Count)
                        return Measurement.GetAt(index);
                    return MeasurementDataPoint.Zero;
                }
            }
            public bool HasNext
            {
                get
                {
                    int index = CurrentIndex + 1;
                    if (index >= 0 && index < Measurement.Count)
                        return true;
                    return false;
                }
            }
        }

        private string _name = string.Empty;
        /// <summary>
        /// True writes each value as formatted text, false as the rounded double; a null start
        /// offset leaves out the UTC column.
        /// </summary>
        private bool _useFormatedValues = true;
        private DateTimeOffset? _startOffset = null;
        private List<IMeasurementData> _measurements = new List<IMeasurementData>();

        public MeasurementTableBuilder TableName(string value)
        {
            _name = value;
            return this;
        }

        public MeasurementTableBuilder UseFormatedValues(bool value)
        {
            _useFormatedValues = value;
            return this;
        }

        public MeasurementTableBuilder IncludeUTCTime(DateTimeOffset? startOffset)
        {
            _startOffset = startOffset;
            return this;
        }

        public MeasurementTableBuilder AddMeasurement(IMeasurementData value)
        {
            _measurements.Add(value);
            return this;
        }

        public Table Create()
        {
            Table table = new Table(TranslatedText.UnTranslatedText(_name));
            TableColumn timeColumnSeconds = table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
            TableColumn timeColumnString = table.NewColumn(TranslatedText.UnTranslatedText("Time[hh:mm:ss]"));
            TableColumn timeColumnUTC = _startOffset.HasValue ? table.NewColumn(TranslatedText.UnTranslatedText("Time[utc]")) : null;

            List<Record> records = new List<Record>();
            TimeSpan firstTime = TimeSpan.MaxValue;
            TimeSpan lastTime = TimeSpan.Zero;

            // Add basic measurement data
            _measurements.Sort((x, y) => { return CompareMeasurementIndex(x, y); });
            // The sort above reorders the builder's own list in place, and because List.Sort is
            // not stable, measurements of equal order may swap places; empty measurements get no
            // column.
            foreach (IMeasurementData measurement in _measurements)
            {
                if (!measurement.IsEmpty)
                {
                    // The merge relies on each measurement's points being in ascending time, so
                    // the first and last points give its span.
                    TimeSpan startTime = measurement.GetAt(0).Time;
                    TimeSpan finishTime = measurement.LastOrDefault().Time;

                    if (startTime < firstTime)
                        firstTime = startTime;
                    if (finishTime > lastTime)
                        lastTime = finishTime;

                    string tableName = MeasurementTypeNames.ShortDisplayNameWithUnits(measurement.MeasurementIdentifier, measurement.MeasurementUnit);
                    TableColumn column = table.NewColumn(TranslatedText.UnTranslatedText(tableName));
                    Record record = new Record();
                    record.Column = column;
                    record.Measurement = measurement;
                    record.CurrentIndex = -1;
                    record.Decimals = MeasurementTypeDecimals.Decimals(measurement.MeasurementType);
                    records.Add(record);
                }
            }

            // Starting one second early lets the loop run even when all data share one timestamp:
            // a single point at 5 s gives time 4 s, one row at 5 s, then time equals lastTime and
            // the loop ends. With no non-empty measurement, time stays far above a lastTime of
            // zero, and the table gets headers only.
            TimeSpan time = firstTime - TimeSpan.FromSeconds(1);
            while (time < lastTime)
            {
                TableRow row = table.NewRow();
                TimeSpan nextTime = TimeSpan.MaxValue;
                bool foundNextTime = false;

                foreach (Record record in records)
                {
                    if (record.HasNext)
                    {
                        MeasurementDataPoint next = record.Next;
                        // The earliest upcoming point at or after the current time, across all
                        // measurements, becomes this row's timestamp.
                        if (next.Time >= time && next.Time < nextTime)
                        {
                            nextTime = next.Time;
                            foundNextTime = true;
                        }
                    }
                }

                // Stops when no measurement has a point left at or after the current time.
                if (!foundNextTime)
                    break;

                time = nextTime;

                // Seconds are rounded with the Elapsed type's decimals, and the text column is
                // built from that rounded value; "hh" shows only the hours part, so 90061 s (one
                // day and 1:01:01) prints as 01:01:01.
                float timeAsSeconds = (float)Math.Round(nextTime.TotalSeconds, MeasurementTypeDecimals.Decimals(MeasurementType.Elapsed));
                string timeAsString = TimeSpan.FromSeconds(timeAsSeconds).ToString("hh\\:mm\\:ss");
                row[timeColumnSeconds.Ordinal] = timeAsSeconds;
                row[timeColumnString.Ordinal] = timeAsString;

                if (timeColumnUTC != null && _startOffset.HasValue)
                {
                    // The start offset plus the rounded seconds, converted to UTC and written in
                    // round-trip ISO 8601 form.
                    DateTimeOffset utcTime = _startOffset.Value + TimeSpan.FromSeconds(timeAsSeconds);
                    row[timeColumnUTC.Ordinal] = utcTime.ToUniversalTime().ToString("o");
                }

                foreach (Record record in records)
                {
                    // Scans forward from the cursor. A point at the row's time is written and
                    // consumed, an earlier point is skipped, and a later point leaves the cell
                    // empty for a later row. With duplicate timestamps only the first point is
                    // written; the second is already earlier than the next row's time and is
                    // skipped.
                    for (int recordIndex = record.CurrentIndex; recordIndex < record.Measurement.Count; ++recordIndex)
                    {
                        record.CurrentIndex = recordIndex;
                        if (!record.HasNext)
                        {
                            break;
                        }

                        MeasurementDataPoint current = record.Next;
                        if (current.Time == time)
                        {
                            // Rounded before it is formatted or stored, e.g. 2 decimals turn
                            // 12.3456 into 12.35.
                            double value = Math.Round(current.Value, record.Decimals);
                            if (_useFormatedValues)
                            {
                                row[record.Column.Ordinal] = MeasurementTypeStringFormat.FormattedValueForDataTable(record.Measurement.MeasurementType, value);
                            }
                            else
                            {
                                row[record.Column.Ordinal] = value;
                            }
                            ++record.CurrentIndex;
                            break;
                        } else if (current.Time < time)
                        {
                            // Do nothing - continue
                        } else if (current.Time > time)
                        {
                            // Skip - do not have data for this timestamp.
                            break;
                        }
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Orders ascending by MeasurementTypeOrder, with equal orders comparing as 0; orders 3 and
        /// 1 give 1, placing the second measurement first.
        /// </summary>
        public static int CompareMeasurementIndex(IMeasurementData a, IMeasurementData b)
        {
            int orderA = MeasurementTypeOrder.Order(a.MeasurementIdentifier);
            int orderB = MeasurementTypeOrder.Order(b.MeasurementIdentifier);

            if (orderA == orderB)
                return 0;
            if (orderA > orderB)
                return 1;

            return -1;
        }
    }
}
