/*
 * Records a history entry with a timestamp, a version number, details text and eight optional
 * string parameters that default to null. No property here is marked as primary key.
 */
using System;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class SchemeHistoryDTO
    {
        public DateTimeOffset TimeStamp { get; set; }

        public long Version { get; set; }

        public string Details { get; set; }

        public string Parameter1 { get; set; } = null;
        public string Parameter2 { get; set; } = null;
        public string Parameter3 { get; set; } = null;
        public string Parameter4 { get; set; } = null;
        public string Parameter5 { get; set; } = null;
        public string Parameter6 { get; set; } = null;
        public string Parameter7 { get; set; } = null;
        public string Parameter8 { get; set; } = null;
    }
}
