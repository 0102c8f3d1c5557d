/*
 * Callback signature for ISyncEntity.SyncEntityUpdate, carrying a SyncEntityUpdateEvent.
 */
using CYMENIA.Data.DataAccess.Message;

namespace CYMENIA.Data.DataAccess.Sync
{
    public delegate void SyncEntityUpdateHandler(object sender, SyncEntityUpdateEvent args);
}
