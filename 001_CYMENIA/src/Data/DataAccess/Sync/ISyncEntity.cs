/*
 * Syncable entity with an identifier, deleted and modified flags and an update event; only its
 * primary sync handle is settable.
 */
using CYMENIA.Data.DataAccess.Message;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface ISyncEntity
    {
        event SyncEntityUpdateHandler SyncEntityUpdate;

        string Identification { get; }

        bool Deleted { get; }

        bool IsModified { get; }

        SyncEntityHandle? SyncHandleSecondary { get; }

        SyncEntityHandle? SyncHandlePrimary { get; set; }
    }
}
