/*
 * Maps a session's source identification to a target identification with a timestamp; as primary
 * key, each source appears at most once.
 */
using System;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class SessionMigrationDTO
    {
        [PrimaryKey]
        public string SourceIdentification { get; set; }

        public string TargetIdentification { get; set; }

        public DateTimeOffset TimeStamp { get; set; }
    }
}
