using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Tables
{
    /// <summary>
    /// Builds tables from (column name, value) pairs.
    /// </summary>
    public static class TableFactory
    {
        public static Table CreateSingleRowTable(TranslatedText name, IEnumerable<Tuple<string, object>> columnData)
        {
            var table = new Table(name);
            AppendRowToTable(table, true, columnData);
            return table;
        }

        /// <summary>
        /// With newRow the values go into a new row; without, into the last row (a new one when the
        /// table has none). A column is added for each name the table lacks.
        /// </summary>
        public static void AppendRowToTable(Table table, bool newRow, IEnumerable<Tuple<string, object>> columnData)
        {
            var row = newRow || table.Rows.Count == 0 ? table.NewRow() : table.Rows[table.Rows.Count - 1];
            foreach (var value in columnData)
            {
                var column = table.Columns.FirstOrDefault(x => (string)x.ColumnName == value.Item1)
                             ?? table.NewColumn(TranslatedText.UnTranslatedText(value.Item1));
                row[column.Ordinal] = value.Item2;
            }
        }
    }
}
