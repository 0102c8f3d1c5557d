/*
 * Keeps a table as a list of columns and a list of rows. NewColumn numbers each column by its
 * position. A row stores its cells in a list indexed by that number and grows the list when
 * written.
 */
using System.Collections.Generic;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Tables
{
    /// <summary>
    /// A named table of columns and rows; a row's values are reached by column ordinal.
    /// </summary>
    public class Table
    {
        public Table(TranslatedText name)
        {
            Name = name;
        }

        public TranslatedText Name { get; }

        public IList<TableColumn> Columns { get; } = new List<TableColumn>();

        public IList<TableRow> Rows { get; } = new List<TableRow>();

        public bool IsEmpty => Rows.Count == 0;

        public TableColumn NewColumn(TranslatedText columnName)
        {
            // The ordinal is the column count before adding, so the first column gets 0 and the
            // third gets 2. This matches the column's index in Columns as long as columns are only
            // added here.
            var column = new TableColumn(columnName, Columns.Count);
            Columns.Add(column);
            return column;
        }

        public TableRow NewRow()
        {
            var row = new TableRow();
            Rows.Add(row);
            return row;
        }
    }

    public class TableColumn
    {
        public TableColumn(TranslatedText columnName, int ordinal)
        {
            ColumnName = columnName;
            Ordinal = ordinal;
        }

        public TranslatedText ColumnName { get; }

        public int Ordinal { get; }
    }

    /// <summary>
    /// A cell that was never set reads as null.
    /// </summary>
    public class TableRow
    {
        private readonly List<object> _values = new List<object>();

        public object this[int ordinal]
        {
            // Reading past the stored values returns null rather than throwing, so a row may be
            // shorter than the column list.
            get => ordinal < _values.Count ? _values[ordinal] : null;
            set
            {
                while (_values.Count <= ordinal) _values.Add(null);
                // Setting ordinal 3 on a row holding one value first pads cells 1 and 2 with null,
                // so skipped cells read as null.
                _values[ordinal] = value;
            }
        }
    }
}
