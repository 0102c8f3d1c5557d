/*
 * Keeps a named collection of tables in creation order, which grows as NewTable creates and
 * appends each new table.
 */
using System.Collections.Generic;

namespace CYMENIA.Common.Tables
{
    public class TableSet
    {
        public TableSet(string name)
        {
            this.Name = name;
            this.Tables = new List<Table>();
        }

        public string Name { get; }

        /// <summary>
        /// Exposed read-only but backed by a List, which lets NewTable append to it.
        /// </summary>
        public IReadOnlyList<Table> Tables { get; }

        /// <summary>
        /// Returns the table it just appended so the caller can fill it in.
        /// </summary>
        public Table NewTable(string name)
        {
            var table = new Table(name);

            ((List<Table>)this.Tables).Add(table);

            return table;
        }
    }
}
