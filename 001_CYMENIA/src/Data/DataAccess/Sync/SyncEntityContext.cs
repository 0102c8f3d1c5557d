/*
 * Names the organization and athlete that a sync run works on, by their identifier strings, and
 * carries a SyncState that the constructor creates fresh. Empty is the default value, so both
 * identifiers are null and both Has properties are false. An empty string also counts as missing.
 */
using System;

namespace CYMENIA.Data.DataAccess.Sync
{
    public struct SyncEntityContext
    {
        public static readonly SyncEntityContext Empty;

        public SyncEntityContext(String organizationIdentifier, String athleteIdentifier)
        {
            OrganizationIdentifier = organizationIdentifier;
            AthleteIdentifier = athleteIdentifier;
            SyncState = new SyncState();
        }

        public string OrganizationIdentifier { get; }

        public string AthleteIdentifier { get; }

        public bool HasOrganizationIdentifier => !string.IsNullOrEmpty(OrganizationIdentifier);

        public bool HasAthleteIdentifier => !string.IsNullOrEmpty(AthleteIdentifier);

        /// <summary>
        /// The server versions the access call found for this sync run; null on Empty.
        /// </summary>
        public SyncState SyncState { get; }
    }
}
