/*
 * Builds at most one diagnostics table from measurement records, with one row per record holding
 * time, type, value and details. It returns an empty list for null or empty input, and otherwise a
 * list with one table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
    public static class SessionDiagnosticsTableBuilder
    {
        public static List<Table> Create(IEnumerable<IMeasurementRecord> logItems)
        {
            var tables = new List<Table>();
            // Any() and the foreach below each enumerate logItems, so a lazily built sequence is
            // evaluated twice.
            if (logItems != null && logItems.Any())
            {
                var table = new Table(TranslatedText.UnTranslatedText("SessionDiagnostics"));

                var timeColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
                var typeColumn = table.NewColumn(TranslatedText.UnTranslatedText("Type[type]"));
                var valueColumn = table.NewColumn(TranslatedText.UnTranslatedText("Value[value]"));
                var detailsColumn = table.NewColumn(TranslatedText.UnTranslatedText("Details"));

                foreach (var logItem in logItems)
                {
                    // Time is rounded to one decimal and stored as a float; for example, 12.34 s
                    // becomes 12.3.
                    var time = (float)Math.Round(logItem.Time.TotalSeconds, 1);

                    var r = table.NewRow();
                    r[timeColumn.Ordinal] = time;
                    r[typeColumn.Ordinal] = logItem.Type.ToString();
                    r[valueColumn.Ordinal] = logItem.Value;
                    // For device errors, the value is read as an error code. It is cast to int,
                    // which truncates toward zero, then looked up for a description, and any
                    // non-empty detail is appended after a space. Every other record type keeps
                    // its detail unchanged.
                    if (logItem.Type == MeasurementRecordType.DeviceError)
                    {
                        var error = DeviceErrorToString.GetErrorDescriptionWithoutNewline((int)logItem.Value);
                        if (!string.IsNullOrEmpty(logItem.Detail))
                        {
                            error += " " + logItem.Detail;
                        }
                        r[detailsColumn.Ordinal] = error;
                    }
                    else
                    {
                        r[detailsColumn.Ordinal] = logItem.Detail;
                    }
                }
                tables.Add(table);
            }
            return tables;
        }
    }
}
