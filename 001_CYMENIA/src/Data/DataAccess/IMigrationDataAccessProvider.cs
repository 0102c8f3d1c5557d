using System;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess
{
    /// <summary>
    /// Each call records a pairing of a source identifier with a target identifier.
    /// </summary>
    public interface IMigrationDataAccessProvider
    {
        /// <summary>
        /// True when this source was already saved as migrated to this target.
        /// </summary>
        Task<bool> IsAthleteMigrationCompleteAsync(String sourceIdentifier, String targetIdentifier);
        Task<bool> IsSessionMigrationCompleteAsync(String sourceIdentifier, String targetIdentifier);
        Task SaveAthleteMigrationAsync(String sourceIdentifier, String targetIdentifier);
        Task SaveSessionMigrationAsync(String sourceIdentifier, String targetIdentifier);
    }
}
