/*
 * Lookups used during sync: the latest version per side, mapping entities to and from sync handles
 * for a given mode, and fetching an entity by identifier.
 */
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface ISyncEntityRepository<T> where T : ISyncEntity
    {
        Task<SyncEntityVersion> GetLatestVersionAsync(SyncEntityContext context, SyncEntityProviderMode mode);

        Task<SyncEntityHandle?> GetSyncHandleAsync(SyncEntityProviderMode mode, T entity);

        Task<T> GetEntityFromSyncHandleAsync(SyncEntityProviderMode mode, SyncEntityHandle handle);
        
        Task<T> GetEntityAsync(SyncEntityContext context, string entityId);
    }
}
