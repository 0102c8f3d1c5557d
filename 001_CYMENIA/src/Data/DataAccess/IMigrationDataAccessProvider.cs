using System;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess
{
    /// <summary>
    /// Each call records a pairing of a source identifier with a target identifier.
    /// </summary>
    public interface IMigrationDataAccessProvider
    {
        Task SaveAthleteMigrationAsync(String sourceIdentifier, String targetIdentifier);
        Task SaveSessionMigrationAsync(String sourceIdentifier, String targetIdentifier);
    }
}
