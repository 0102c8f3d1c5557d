/*
 * Contract for the sync coordinator: it pairs entity providers, or access providers, to be kept in
 * step, runs syncs on demand or in the background, reports last sync time, mode and busy state
 * with change events, and accepts entity update notices as an ISyncEntityNotifier.
 */
using System;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync
{
    public interface IDataSyncManager : ISyncEntityNotifier
    {
        Task InitializeAsync();

        DateTime? LastSyncTime { get; }

        DataSyncMode Mode { get; set; }

        event EventHandler ModeChanged;

        bool IsBusy { get; }

        event EventHandler IsBusyChanged;

        bool IsSyncUnavailable { get; }

        void ResetLastSyncTime();

        Task PerformAsync(bool force = false, bool silent = true);

        void PerformSyncInBackground();

        bool IsRegisterComplete { get; set; }

        ISyncWorker<ISyncEntity> Register<T>(ISyncEntityProvider<T> first, ISyncEntityProvider<T> second) where T : ISyncEntity;

        /// <summary>
        /// The access rights of the second provider are copied into the first on each sync.
        /// </summary>
        void Register(IEntityAccessProvider first, IEntityAccessProvider second);
    }
}
