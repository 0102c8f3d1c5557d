/*
 * Outcome of syncing one entity, as passed to NotifyEntityUpdateAsync.
 */
namespace CYMENIA.Data.DataAccess.Sync
{
    public enum SyncResult
    {
        ACCEPTED,
        REJECTED,
        MERGE
    }
}
