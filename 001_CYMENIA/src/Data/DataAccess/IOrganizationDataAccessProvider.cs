/*
 * Organization store that joins plain load, save and delete calls with the sync provider and
 * repository contracts; LoadAllAsync includes deleted entries unless asked not to.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess
{
    public interface IOrganizationDataAccessProvider : ISyncEntityProvider<Organization>, ISyncEntityRepository<Organization>
    {
        Task InitializeAsync();

        Task<List<Organization>> LoadAllAsync(bool includeDeleted = true);

        Task<Organization> LoadAsync(string entityIdentifier);

        Task SaveAsync(Organization entity);

        Task DeleteAsync(Organization entity);
    }
}
