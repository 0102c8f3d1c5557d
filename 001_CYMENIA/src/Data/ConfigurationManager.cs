/*
 * Keeps the one Configuration the app works with and loads or saves it through a file-based
 * provider. A single-slot semaphore serializes LoadAsync and SaveAsync, so a save never runs while
 * a load is replacing Current. Current stays null until LoadAsync completes, and SaveAsync does
 * nothing while it is null.
 */
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.JSON;

namespace CYMENIA.Data
{
    public static class ConfigurationManager
    {
        static ConfigurationManager()
        {
            _sync = new System.Threading.SemaphoreSlim(1, 1);
            _dataAccess = new FileConfigurationDataAccessProvider();
        }

        public static Configuration Current { get; private set; }

        public static async Task LoadAsync()
        {
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                Current = await _dataAccess.LoadAsync();
            }
            finally
            {
                _sync.Release();
            }
        }

        public static async Task SaveAsync()
        {
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                var config = Current;
                if (config != null)
                {
                    await _dataAccess.SaveAsync(config);
                }
            }
            finally
            {
                _sync.Release();
            }
        }

        private static SemaphoreSlim _sync = null;
        private static IConfigurationDataAccessProvider _dataAccess = null;
    }
}
