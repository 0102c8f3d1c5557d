/*
 * Receives an entity together with the outcome of syncing it.
 */
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Message;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface ISyncEntityNotifier
    {
        Task NotifyEntityUpdateAsync(ISyncEntity entity, SyncResult result);
    }
}
