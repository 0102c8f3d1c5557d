/*
 * Loads and saves the application's one Configuration object.
 */
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess
{
    public interface IConfigurationDataAccessProvider
    {
        Task<Configuration> LoadAsync();
        Task SaveAsync(Configuration config);
    }
}
