/*
 * Tracks the current organization and loads, saves and deletes organizations through a data
 * provider, with one semaphore per manager around each provider call. Setting Current resets the
 * sync manager's last sync time, turns a deleted organization into null, writes the identification
 * into ConfigurationManager.Current and saves that configuration in the background. Saves start a
 * background sync, deletes await one, and sync updates to the current organization reload it.
 * OnInitializeAsync initializes the provider first, then the sync manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Message;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.Core.Message;
using CYMENIA.Util;

namespace CYMENIA.Data
{
    public sealed class OrganizationManager : BaseInitializable
    {
        public OrganizationManager(IOrganizationDataAccessProvider dataProvider, IEntityAccessProvider entityAccess, IDataSyncManager syncManager)
        {
            _syncManager = syncManager;
            _dataAccess = dataProvider;

            // Subscribed at construction; each update is started without being awaited, so the
            // message sender does not wait for the reload.
            MessageHelper.Subscribe<SyncEntityUpdateEvent>(this, (sender, message) => ThreadHelper.Forget(OnSyncEntityUpdate(message)));
        }

        protected override async Task OnInitializeAsync()
        {
            await _dataAccess.InitializeAsync();
            await _syncManager.InitializeAsync();
        }

        public bool HasCurrent => Current != null;

        public Organization Current
        {
            get => _current;
            private set
            {
                // Assigning the same instance does nothing: no sync reset, configuration save or
                // event.
                if (object.ReferenceEquals(_current, value))
                    return;

                _ = _current;
                _current = value;
                _syncManager.ResetLastSyncTime();
                // A deleted organization is not kept as current. It becomes null, though the sync
                // time has already been reset.
                if (_current != null && _current.Deleted)
                    _current = null;

                // Needs ConfigurationManager.Current to be loaded; while it is null this line
                // throws.
                ConfigurationManager.Current.CurrentOrganizationIdentification = _current?.Identification;
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());

                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task<Organization> CreateAsync()
        {
            // Loads by a fresh GUID and names the result "Default" in memory only; nothing is
            // saved here.
            var org = await LoadAsync(Guid.NewGuid().ToString());
            org.Name = "Default";
            return org;
        }

        public Task UpdateCurrent(Organization entity)
        {
            // Listeners get CurrentChanged from this line on every call, even when the same entity
            // was passed and the setter returned early; on a real change they get it twice.
            Current = entity;
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public async Task<List<Organization>> GetAllAsync()
        {
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.LoadAllAsync(false);
            }
            finally
            {
                _sync.Release();
            }
        }

        public async Task<Organization> LoadAsync(string entityIdentifier)
        {
            if (string.IsNullOrEmpty(entityIdentifier))
                return null;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.LoadAsync(entityIdentifier);
            }
            finally
            {
                _sync.Release();
            }
        }

        public async Task SaveAsync(Organization entity)
        {
            if (entity == null)
                return;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dataAccess.SaveAsync(entity);
                // Modified flags are cleared only after the provider save returns; if it throws
                // they stay set and no sync starts.
                entity.ClearModified();
            }
            finally
            {
                _sync.Release();
            }

            PerformSyncInBackground();
        }

        public async Task DeleteAsync(Organization entity)
        {
            if (entity == null)
                return;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dataAccess.DeleteAsync(entity);
                entity.ClearModified();
            }
            finally
            {
                _sync.Release();
            }

            // Unlike SaveAsync, a delete waits for a silent, non-forced sync to finish.
            await PerformSyncAsync(force: false, silent: true);
        }

        public async Task PerformSyncAsync(CancellationToken? cancelToken = null, bool force = false, bool silent = true)
        {
            await _syncManager.PerformAsync(force: force, silent: silent);
        }

        public void PerformSyncInBackground()
        {
            _syncManager.PerformSyncInBackground();
        }

        public async Task<Organization> SelectFirstOrCreate(bool orCreate = true)
        {
            var entities = await GetAllAsync();
            var entity = entities.FirstOrDefault();
            // With orCreate false and no stored organizations, Current becomes null.
            if ((entity == null) & orCreate)
            {
                entity = await CreateAsync();
            }

            UpdateCurrent(entity);
            return Current;
        }

        public async Task SetupDefaultOfflineOrganizationAsync()
        {
            var entity = Current;
            if (entity == null)
            {
                entity = await SelectFirstOrCreate();
                // Only an organization chosen here is renamed to the offline default and saved; an
                // existing Current keeps its name.
                if (entity.Name != Organization.DEFAULT_OFFLINE_NAME)
                {
                    entity.Name = Organization.DEFAULT_OFFLINE_NAME;
                    await SaveAsync(entity);
                }
            }

            entity = Current;
            if (entity != null)
            {
                var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
                var currentUser = athleteManager.Current;
                // Asks the athlete manager to select a user of this organization when there is no
                // current user or the current one belongs to another organization.
                if (currentUser == null)
                {
                    await athleteManager.SelectFirstOrCreate(entity);
                }
                else if (currentUser.OrganizationIdentifier != entity.Identification)
                {
                    await athleteManager.SelectFirstOrCreate(entity);
                }
            }
        }

        public async Task SelectByRemoteIdAsync(string remoteOrganizationId)
        {
            if (string.IsNullOrEmpty(remoteOrganizationId))
                return;

            await GetAllAsync();

            // Looks up the local organization mapped to the remote id; when none is found, Current
            // is left unchanged.
            var org = await _dataAccess.GetEntityFromSyncHandleAsync(SyncEntityProviderMode.Primary, new SyncEntityHandle(remoteOrganizationId, SyncEntityVersion.ZERO));
            if (org != null)
                UpdateCurrent(org);
        }


        public event EventHandler CurrentChanged;

        private async Task OnSyncEntityUpdate(SyncEntityUpdateEvent args)
        {
            if (Current == null)
                return;

            if (args.Entity is Organization org)
            {
                // Only an update for the current organization's identification reloads it. The
                // freshly loaded instance is a different reference, so the setter runs in full
                // again.
                if (Current.Identification == org.Identification)
                    UpdateCurrent(await LoadAsync(Current.Identification));
            }
        }


        private readonly IDataSyncManager _syncManager = null;
        private readonly IOrganizationDataAccessProvider _dataAccess = null;

        private Organization _current = null;
        private SemaphoreSlim _sync = new SemaphoreSlim(1, 1);
    }
}
