/*
 * Coordinates cloud data sync: PerformAsync runs the registered access workers and then the entity
 * workers, guarded by a single-slot semaphore so only one sync runs at a time. Background requests
 * go into an Rx subject whose buffer collapses a burst of requests into one silent, non-forced
 * PerformAsync on a background thread. A non-forced run is skipped when offline or too soon after
 * the last attempt, and every run is skipped when signed out or when Mode is not Enabled. Entity
 * changes reported through NotifyEntityUpdateAsync are queued and sent as messages on the main
 * thread once the sync has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Cloud;
using CYMENIA.Core.Message;
using CYMENIA.Threading;
using CYMENIA.Data.DataAccess.Message;

namespace CYMENIA.Data.DataAccess.Sync.Internal
{
    public class DataSyncManager : BaseInitializable, IDataSyncManager, ISyncEntityNotifier
    {
        private readonly ICloudManager _cloudManager;
        private readonly ISyncManagerConfiguration _configuration;
        /// <summary>
        /// Entity workers run in registration order, and a failure stops the rest.
        /// </summary>
        private List<ISyncWorker<ISyncEntity>> _workers = new List<ISyncWorker<ISyncEntity>>();
        private List<EntityAccessWorker> _accessWorkers = new List<EntityAccessWorker>();
        private bool _isBusy = false;
        /// <summary>
        /// Set when a sync got past the skip checks and did not succeed.
        /// </summary>
        private bool _lastAttemptFailed = false;
        /// <summary>
        /// Reset to false at the start of every run that passes the connectivity check, so only a
        /// run that ends its worker loop with success updates LastSyncTime.
        /// </summary>
        private bool _lastSyncSuccess = false;
        private Subject<bool> _syncRequested;
        private IDisposable _syncRequestBuffer;
        /// <summary>
        /// Filled by NotifyEntityUpdateAsync and emptied only in PerformAsync's finally block.
        /// </summary>
        private List<SyncEntityUpdateEvent> _notifyQueue = new List<SyncEntityUpdateEvent>();

        /// <summary>
        /// Allows one sync at a time; PerformAsync waits at most two seconds for it.
        /// </summary>
        private SemaphoreSlim _sync = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Time of the last run that passed the login and mode checks; it starts at
        /// DateTime.MinValue, so the first call never hits the minimum delay.
        /// </summary>
        private DateTime _lastSyncAttempt = DateTime.MinValue;

        public DataSyncManager(ICloudManager cloudManager, ISyncManagerConfiguration configuration)
        {
            _cloudManager = cloudManager;
            _configuration = configuration;

            _syncRequested = new Subject<bool>();
            // Buffer emits a list at the end of each window of MINIMUM_SYNC_DELAY plus 100 ms, or
            // earlier once 999 requests arrive. Empty windows are dropped, so ten requests within
            // one window start only one sync.
            _syncRequestBuffer = _syncRequested
                .Buffer(SyncConstants.MINIMUM_SYNC_DELAY + TimeSpan.FromMilliseconds(100), 999)
                .Where(a => a.Any())
                .Subscribe(x =>
                {
                    // silent: true means errors are logged and swallowed inside PerformAsync
                    // rather than reaching this callback.
                    ThreadHelper.RunOnBackgroundThread(async () =>
                    {
                        await PerformAsync(force: false, silent: true);
                    });
                }, e =>
                {
                    Log.Error("Subscribe syncRequestBuffer", e);
                });
        }

        /// <summary>
        /// The last (successful) time a sync operation was performed.
        /// </summary>
        public DateTime? LastSyncTime
        {
            get
            {
                return _configuration.LastSyncTime;
            }

            private set
            {
                _configuration.LastSyncTime = value;
            }
        }

        /// <summary>
        /// Sync mode for what scenario data should be synced.
        /// </summary>
        public DataSyncMode Mode
        {
            get => _configuration.DataSyncMode;
            set
            {
                // ModeChanged fires only when the value actually changes.
                if (_configuration.DataSyncMode != value)
                {
                    _configuration.DataSyncMode = value;
                    ModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ModeChanged;

        /// <summary>
        /// True while the workers run.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    IsBusyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsBusyChanged;

        /// <summary>
        /// A signed-in user whose last sync failed or whose sign-in has expired.
        /// </summary>
        public bool IsSyncUnavailable => _cloudManager.IsLoggedIn && (_cloudManager.RequiresReAuthentication || _lastAttemptFailed);

        protected override async Task OnInitializeAsync()
        {
            // Access workers are initialized before entity workers, one at a time.
            foreach (var worker in _accessWorkers)
            {
                await worker.InitializeAsync();
            }

            foreach (ISyncWorker<ISyncEntity> worker in _workers)
            {
                await worker.InitializeAsync();
            }
        }

        public void ResetLastSyncTime()
        {
            // Only the stored time is cleared; _lastSyncAttempt is untouched, so the minimum delay
            // still applies to the next non-forced run.
            _configuration.LastSyncTime = null;
        }

        /// <summary>
        /// Request a background sync. NOTE: Do not use this to perform a data sync
        /// and wait for the operation to complete before continuing. Use `Sync(...)` instead.
        /// </summary>
        public void PerformSyncInBackground()
        {
            // The requested sync starts only when the buffer window closes, not at once.
            _syncRequested?.OnNext(true);
        }

        /// <summary>
        /// Perform sync. Will complete when sync has completed. If sync is
        /// already in progress current call will block until sync is complete.
        /// </summary>
        /// <param name="force">Request sync regardless of interval since last sync,
        /// and regardless of connectivity. Intended for pull-to-refresh.</param>
        /// <param name="silent">If true, catch any exceptions and suppress. If false,
        /// allow  any exceptions to be thrown and propagate.</param>
        public async Task PerformAsync(bool force = false, bool silent = true)
        {
            List<SyncEntityUpdateEvent> notifications = null;

            // If another sync still holds the semaphore after two seconds, this call returns
            // without syncing.
            if (await _sync.WaitAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false) == false)
            {
                return;
            }

            // This check runs before the try block, so the semaphore is released here by hand;
            // returns inside the try block are released by finally.
            if (force == false && CheckConnectivity() == false)
            {
                _sync.Release();
                return;
            }

            try
            {
                _lastSyncSuccess = false;

                // Example: if the last attempt was 5 seconds ago and the minimum delay is longer
                // than that, a non-forced call returns here. Wi-Fi selects
                // MINIMUM_SYNC_DELAY_WIFI.
                if (force == false && DateTime.Now - _lastSyncAttempt < GetMinimumDelaySinceLastSync())
                {
                    return;
                }

                // The login and mode checks apply to forced calls as well.
                if (!_cloudManager.IsLoggedIn)
                {
                    return;
                }

                if (Mode != DataSyncMode.Enabled)
                {
                    return;
                }

                // Recorded before the workers run, so a failed attempt also starts a new delay
                // window.
                _lastSyncAttempt = DateTime.Now;

                var context = new SyncEntityContext(_configuration.CurrentOrganizationIdentifier, _configuration.CurrentAthleteIdentifier);

                // Assumed failed until the loop completes, so an exception below leaves it true
                // and makes IsSyncUnavailable report true for a signed-in user.
                _lastAttemptFailed = true;
                IsBusy = true;

                // Access rights and server versions come first, so the entity workers find them in
                // the context.
                foreach (var accessWorker in _accessWorkers)
                {
                    // An exception from an access worker ends the run before any entity worker
                    // starts.
                    await accessWorker.PerformAsync(context);
                }

                bool success = true;

                foreach (ISyncWorker<ISyncEntity> worker in _workers)
                {
                    // Short-circuits and breaks on the first false: with workers A, B and C, where
                    // B returns false, C never runs and the run counts as failed.
                    success = success && await worker.PerformAsync(context);

                    if (!success)
                    {
                        break;
                    }
                }

                _lastSyncSuccess = success;
                _lastAttemptFailed = !success;
            }
            catch (CloudLoginRequiredException e)
            {
                Log.Warning($"data sync failed: requires auth. {(silent ? "(silent fail)" : "")}");

                if (!silent)
                {
                    // Rethrown only when silent is false; the finally block still runs first.
                    throw e;
                }
            }
            catch (Exception e)
            {
                Log.Warning($"data sync failed: {e.Message}");

                if (!silent)
                {
                    // ExceptionDispatchInfo rethrows while keeping the original stack trace.
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
            finally
            {
                if (_lastSyncSuccess)
                {
                    LastSyncTime = DateTime.Now;
                }

                // The queue is copied and cleared before the semaphore is released, so the next
                // run starts with an empty queue.
                notifications = new List<SyncEntityUpdateEvent>(_notifyQueue);
                _notifyQueue.Clear();
                IsBusy = false;
                _sync.Release();
            }

            // Reached only when no exception left the method; on a rethrow, the events just taken
            // from the queue are not sent.
            if (notifications?.Count > 0)
            {
                // Messages go out on the main thread without being awaited, so PerformAsync can
                // complete before they are delivered.
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    foreach (var notify in notifications)
                    {
                        MessageHelper.Send(notify);
                    }

                    await Task.FromResult(true);
                }));
            }
        }

        public bool IsRegisterComplete { get; set; }

        public ISyncWorker<ISyncEntity> Register<T>(ISyncEntityProvider<T> first, ISyncEntityProvider<T> second) where T : ISyncEntity
        {
            // The first provider becomes the worker's secondary and the second its primary,
            // following SyncEntityWorker's constructor order; the worker is named after the entity
            // type.
            var worker = (ISyncWorker<ISyncEntity>)(object)new SyncEntityWorker<T>(typeof(T).Name, first, second);
            _workers.Add(worker);
            // Clearing Initialized records that the new worker has not yet been through
            // OnInitializeAsync.
            Initialized = false;

            return worker;
        }

        /// <summary>
        /// Each sync first copies the access rights from the second provider into the first.
        /// </summary>
        public void Register(IEntityAccessProvider first, IEntityAccessProvider second)
        {
            // Access workers always run before entity workers in PerformAsync, whatever the order
            // of registration.
            _accessWorkers.Add(new EntityAccessWorker(first, second));
            Initialized = false;
        }

        public async Task NotifyEntityUpdateAsync(ISyncEntity entity, SyncResult result)
        {
            // Only queues the event, which is delivered after the current PerformAsync finishes;
            // an event queued outside a sync waits for the next one.
            _notifyQueue.Add(new SyncEntityUpdateEvent()
            {
                Entity = entity,
                Result = result
            });

            await Task.FromResult(true);
        }

        private bool CheckConnectivity()
        {
            // Only full Internet access counts; ConstrainedInternet, Local, None and Unknown all
            // read as offline.
            return (Connectivity.NetworkAccess == NetworkAccess.Internet);
        }

        private TimeSpan GetMinimumDelaySinceLastSync()
        {
            // Any Wi-Fi profile selects the Wi-Fi delay, even when cellular is also active.
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                return SyncConstants.MINIMUM_SYNC_DELAY_WIFI;
            }

            return SyncConstants.MINIMUM_SYNC_DELAY;
        }
    }
}
