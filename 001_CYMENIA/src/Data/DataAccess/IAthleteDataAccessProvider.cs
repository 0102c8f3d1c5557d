/*
 * Per-organization athlete storage that also joins syncing through the sync provider and
 * repository interfaces. LoadAllAsync includes deleted athletes unless includeDeleted is false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess
{
    public interface IAthleteDataAccessProvider : ISyncEntityProvider<Athlete>, ISyncEntityRepository<Athlete>
    {
        Task InitializeAsync();

        Task<List<Athlete>> LoadAllAsync(string organizationIdentifier, bool includeDeleted = true);
        Task<Athlete> LoadAsync(string organizationIdentifier, string athleteIdentifier);
        Task SaveAsync(Athlete user);
        Task DeleteAsync(Athlete user);
    }
}
