/*
 * Performs a backup of its data through the given IBackupManager.
 */
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess
{
    public interface IBackupProvider
    {
        Task PerformBackupAsync(IBackupManager backup);
    }
}
