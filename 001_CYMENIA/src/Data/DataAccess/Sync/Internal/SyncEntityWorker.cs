/*
 * Syncs one entity type between two providers: InitializeAsync initializes each provider that
 * implements IInitializable, and PerformAsync exchanges modified-entity deltas in both directions.
 * The result is true only when the secondary reports no remaining changes after the exchange, and
 * DataSyncManager uses that result to stop its worker loop. Exceptions from the providers
 * propagate to the caller.
 */
using System.Threading.Tasks;
using CYMENIA.BaseTypes;

namespace CYMENIA.Data.DataAccess.Sync.Internal
{
    public class SyncEntityWorker<T> : ISyncWorker<T> where T : ISyncEntity
    {
        private readonly ProviderRecord _secondary;
        private readonly ProviderRecord _primary;

        /// <summary>
        /// Parameter order is secondary first, primary second.
        /// </summary>
        public SyncEntityWorker(string name, ISyncEntityProvider<T> secondary, ISyncEntityProvider<T> primary)
        {
            Name = name;
            _secondary = new ProviderRecord() { Provider = secondary };
            _primary = new ProviderRecord() { Provider = primary };
        }
        public string Name { get; }

        public async Task InitializeAsync()
        {
            // The check is made on the providers held by the ProviderRecord wrappers.
            if (_primary.Provider is IInitializable primaryInitializable)
            {
                // The primary is initialized before the secondary.
                await primaryInitializable.InitializeAsync();
            }

            if (_secondary.Provider is IInitializable secondaryInitializable)
            {
                await secondaryInitializable.InitializeAsync();
            }
        }

        public async Task<bool> PerformAsync(SyncEntityContext context)
        {
            try
            {
                SyncEntityDelta<T> delta;

                // first sync between primary and secondary providers.
                // Clear the changes that might have come from primary.
                // getting secondary again to populate the updates.

                delta = await _primary.Provider.GetModifiedEntitiesAsync(context);
                await _secondary.Provider.UpdateEntitiesAsync(context, delta);
                delta = await _secondary.Provider.GetModifiedEntitiesAsync(context);
                await _primary.Provider.UpdateEntitiesAsync(context, delta);
                // Example: if the primary took every change, this final query is empty and the run
                // succeeds; any entity still reported as modified makes it return false.
                delta = await _secondary.Provider.GetModifiedEntitiesAsync(context);
                return delta.IsEmpty;
            }
            finally
            {
            }
        }

        private class ProviderRecord
        {
            public ISyncEntityProvider<T> Provider;
        }
    }
}
