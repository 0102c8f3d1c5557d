/*
 * Named source of entities for one sync side: find by identifier, creating by default, report what
 * changed, and apply a delta.
 */
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface ISyncEntityProvider<T> where T : ISyncEntity
    {
        string Name { get; }

        Task<T> FindOrCreateAsync(SyncEntityContext context, string entityIdentifier, bool orCreate = true);

        Task<SyncEntityDelta<T>> GetModifiedEntitiesAsync(SyncEntityContext context);

        Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<T> delta);
    }
}
