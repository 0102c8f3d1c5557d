/*
 * Holds the cloud's version counter for each synced entity kind together with the access grants,
 * as the access sync-state request returns them.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public class SyncStateDTO
    {
        public long OrganizationVersion { get; set; }
        public long AthleteVersion { get; set; }
        public long SessionVersion { get; set; }
        public long SessionDataVersion { get; set; }
        public AccessCollectionDTO Access { get; set; }
    }
}
