/*
 * Builds session-mark tables from measurement records, keeping only records whose type counts as a
 * session mark. It starts a new continuation table whenever the current one reaches the row limit.
 * With reducedColumns, only the clock time and details columns are created. Null or empty input
 * returns an empty list; otherwise at least one table is returned, even if no record is a session
 * mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
    public static class SessionMarksTableBuilder
    {
        public static List<Table> Create(IEnumerable<IMeasurementRecord> logItems, bool reducedColumns = false, int maximumNumberOfRowsPerTable = Int32.MaxValue)
        {
            var tables = new List<Table>();
            if (logItems == null || !logItems.Any()) return tables;
                
            var caption = "Session Marks";
            var table = new Table(TranslatedText.UnTranslatedText(caption));

            var timeHHMMSSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[hh:mm:ss]"));
            // These handles stay null when reducedColumns is set, and every use of them is guarded
            // by the same flag.
            TableColumn timeSColumn =null, typeColumn=null, valueColumn=null;
            if (!reducedColumns)
            {
                timeSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
                typeColumn = table.NewColumn(TranslatedText.UnTranslatedText("Type[type]"));
                valueColumn = table.NewColumn(TranslatedText.UnTranslatedText("Value[value]"));
            }
            var detailsColumn = table.NewColumn(TranslatedText.UnTranslatedText("Details"));

            foreach (var logItem in logItems)
            {
                if (logItem.Type.IsSessionMark())
                {
                    var typeString = logItem.Type.DisplayName();
                    var time = (float)Math.Round(logItem.Time.TotalSeconds,1);

                    // The limit is checked before a row is added. When the current table is full,
                    // it is emitted and a fresh table is started. The new caption is numbered by
                    // how many tables have been emitted so far; for example, with a limit of 50
                    // and 120 marks, the captions are "Session Marks", "Session Marks (Continued
                    // 1)" and "Session Marks (Continued 2)", holding 50, 50 and 20 rows.
                    if (table.Rows.Count == maximumNumberOfRowsPerTable)
                    {
                        tables.Add(table);
                        table = new Table(TranslatedText.UnTranslatedText(caption + string.Format(" (Continued {0})",tables.Count)));

                        // The handles are reassigned so that later rows index the new table's
                        // columns rather than the old ones.
                        timeHHMMSSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[hh:mm:ss]"));
                        if (!reducedColumns)
                        {
                            timeSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
                            typeColumn = table.NewColumn(TranslatedText.UnTranslatedText("Type[type]"));
                            valueColumn = table.NewColumn(TranslatedText.UnTranslatedText("Value[value]"));
                        }
                        detailsColumn = table.NewColumn(TranslatedText.UnTranslatedText("Details"));
                    }


                    var r = table.NewRow();
                    r[timeHHMMSSColumn.Ordinal] = TimeSpan.FromSeconds(time).ToString(format: @"hh\:mm\:ss");
                    if (!reducedColumns)
                    {
                        r[timeSColumn.Ordinal] = time;
                        r[typeColumn.Ordinal] = typeString;
                        // Plain SessionMark records leave the value cell unset; other mark types
                        // fill it.
                        if (logItem.Type != MeasurementRecordType.SessionMark)
                        {
                            r[valueColumn.Ordinal] = logItem.Value;
                        }
                    }                            
                    r[detailsColumn.Ordinal] = logItem.Detail;
                }
            }
            // The last table is added even when it is empty, which is why non-empty input always
            // yields at least one table.
            tables.Add(table);

            return tables;
        }
    }
}
