/*
 * A plain session row with its own Id primary key and a few summary columns; it does not derive
 * from EntityDTO, so it has no VTS, PrimaryId or Deleted fields.
 */
using System;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class SessionRecordDTO
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string OrganizationId { get; set; }

        public string Name { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public string State { get; set; }

        public string AthleteId { get; set; }

        public string PlanType { get; set; }
    }
}
