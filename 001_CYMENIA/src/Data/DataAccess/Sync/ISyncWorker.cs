/*
 * Sync worker with an initialize step and a per-context run returning a bool.
 */
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface ISyncWorker<out T> where T : ISyncEntity
    {
        Task InitializeAsync();

        Task<bool> PerformAsync(SyncEntityContext context);
    }
}
