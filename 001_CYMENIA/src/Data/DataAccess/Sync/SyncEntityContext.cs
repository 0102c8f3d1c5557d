using System;

namespace CYMENIA.Data.DataAccess.Sync
{
    public struct SyncEntityContext
    {
        /// <summary>
        /// Both identifiers are null, so this value fits only calls that need no organization or
        /// athlete.
        /// </summary>
        public static readonly SyncEntityContext Empty;

        public SyncEntityContext(String organizationIdentifier, String athleteIdentifier)
        {
            OrganizationIdentifier = organizationIdentifier;
            AthleteIdentifier = athleteIdentifier;
        }

        public string OrganizationIdentifier { get; }

        public string AthleteIdentifier { get; }
    }
}
