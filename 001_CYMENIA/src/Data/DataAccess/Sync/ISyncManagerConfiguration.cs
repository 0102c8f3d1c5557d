/*
 * Sync settings: last sync time and mode are writable; current organization and athlete
 * identifiers are read-only.
 */
using System;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface ISyncManagerConfiguration
    {
        DateTime? LastSyncTime { get; set; }

        DataSyncMode DataSyncMode { get; set; }

        string CurrentOrganizationIdentifier { get; }

        string CurrentAthleteIdentifier { get; }
    }
}
