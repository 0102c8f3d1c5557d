using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess
{
    /// <summary>
    /// Flags are combined per entity; All sets every bit of the byte, including bits that have no
    /// named value.
    /// </summary>
    [System.Flags]
    public enum EntityAccess : byte
    {
        None = 0x0,
        Create = 0x1,
        Read = 0x2,
        Update = 0x4,
        Delete = 0x8,
        All = 0xFF
    }

    /// <summary>
    /// Knows how to check permissions for user access and how to apply any changes that result
    /// </summary>
    public interface IEntityAccessProvider
    {
        /// <summary>
        /// Returns the combined flags; the Can methods answer for a single flag.
        /// </summary>
        Task<EntityAccess> GetAccessAsync(ISyncEntity entity);
        Task<bool> CanCreateAsync(ISyncEntity entity);
        Task<bool> CanReadAsync(ISyncEntity entity);
        Task<bool> CanUpdateAsync(ISyncEntity entity);
        Task<bool> CanDeleteAsync(ISyncEntity entity);

        Task<List<EntityAccessRecord>> GetAllAccessAsync(SyncEntityContext context);
        /// <summary>
        /// Replaces the stored access records with the given list.
        /// </summary>
        Task SetAllAccessAsync(List<EntityAccessRecord> records);
    }
}
