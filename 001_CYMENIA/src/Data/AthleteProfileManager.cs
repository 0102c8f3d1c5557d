using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Exceptions;
using CYMENIA.Data.DataAccess.Message;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;

namespace CYMENIA.Data
{
    /// <summary>
    /// Tracks the current athlete of the current organization, keeps the saved configuration in
    /// step with it (the sync context reads the athlete from there), and loads, saves, copies and
    /// deletes athletes through the athlete data access provider.
    /// </summary>
    public sealed class AthleteProfileManager : BaseInitializable
    {
        public AthleteProfileManager(OrganizationManager organizationManager, IAthleteDataAccessProvider dataProvider,
            IEntityAccessProvider entityAccess, IDataSyncManager syncManager, IEventManagerFactory eventManagerFactory)
        {
            _organizationManager = organizationManager;
            _dataAccess = dataProvider;
            _entityAccess = entityAccess;
            _syncManager = syncManager;
            _eventManager = eventManagerFactory.Create();

            // An athlete only stays current while its organization is the current one.
            _organizationManager.CurrentChanged += OnOrganizationChanged;
            MessageHelper.Subscribe<SyncEntityUpdateEvent>(this, (sender, message) => ThreadHelper.Forget(OnSyncEntityUpdate(message)));
        }

        protected override async Task OnInitializeAsync()
        {
            await _dataAccess.InitializeAsync();
            await _syncManager.InitializeAsync();
        }

        /// <summary>
        /// Handlers are held weakly by the event manager, so a page that never unsubscribes can
        /// still be collected.
        /// </summary>
        public event EventHandler CurrentChanged
        {
            add => _eventManager.AddEventHandler(value);
            remove => _eventManager.RemoveEventHandler(value);
        }

        public Athlete Current
        {
            get => _current;
            private set
            {
                if (object.ReferenceEquals(_current, value))
                    return;

                _current = value;
                // A deleted athlete is stored as no current athlete.
                if (_current != null && _current.Deleted)
                    _current = null;

                // The sync manager takes the athlete of its context from the configuration.
                ConfigurationManager.Current.CurrentUserIdentification = _current?.Identification;
                _syncManager.ResetLastSyncTime();

                RaiseCurrentChanged();
            }
        }

        public bool HasCurrent => Current != null;

        /// <summary>
        /// Makes the athlete current, raises CurrentChanged once (also when it already was
        /// current) and waits for the configuration to be saved.
        /// </summary>
        public async Task UpdateCurrent(Athlete entity)
        {
            var changed = !object.ReferenceEquals(_current, entity);
            Current = entity;
            if (!changed)
                RaiseCurrentChanged();

            await ConfigurationManager.SaveAsync();
        }

        /// <summary>
        /// Loads the current athlete again from the store, dropping unsaved changes.
        /// </summary>
        public async Task ReloadCurrentAsync()
        {
            var current = Current;
            if (current == null)
                return;

            await UpdateCurrent(await LoadAsync(current.OrganizationIdentifier, current.Identification));
        }

        /// <summary>
        /// A new athlete of the organization under a new id; the data access provider stores a
        /// blank record for an unknown id, which the caller fills in and saves.
        /// </summary>
        public async Task<Athlete> CreateAsync(Organization organization)
        {
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.LoadAsync(organization.Identification, Guid.NewGuid().ToString());
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// The organization's athletes, without deleted ones; none without an organization.
        /// </summary>
        public async Task<List<Athlete>> GetAllAsync(Organization organization)
        {
            if (organization == null)
                return new List<Athlete>();

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.LoadAllAsync(organization.Identification, false);
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// Null when the id is unknown; unlike CreateAsync this never stores a new record.
        /// </summary>
        public async Task<Athlete> LoadAsync(Organization organization, string athleteIdentifier)
        {
            if (organization == null)
                return null;

            return await LoadAsync(organization.Identification, athleteIdentifier);
        }

        /// <summary>
        /// Throws EntityAccessException when the user may not update the athlete (only possible
        /// for a synced athlete under access restrictions), then syncs in the background.
        /// </summary>
        public async Task SaveAsync(Athlete entity)
        {
            if (entity == null)
                return;

            if (!await _entityAccess.CanUpdateAsync(entity))
                throw new EntityAccessException(EntityAccess.Update);

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dataAccess.SaveAsync(entity);
                entity.ClearModified();
            }
            finally
            {
                _sync.Release();
            }

            PerformSyncInBackground();
        }

        /// <summary>
        /// Soft-deletes the athlete (its sessions are deleted by the caller first); a deleted
        /// current athlete stops being current. Throws EntityAccessException without the delete
        /// right. Waits for a silent sync, like the organization manager does.
        /// </summary>
        public async Task DeleteAsync(Athlete entity)
        {
            if (entity == null)
                return;

            if (!await _entityAccess.CanDeleteAsync(entity))
                throw new EntityAccessException(EntityAccess.Delete);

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

            if (Current != null && Current.Identification == entity.Identification)
                await UpdateCurrent(null);

            await PerformSyncAsync(force: false, silent: true);
        }

        /// <summary>
        /// Restores the organization's athlete deleted last (a soft delete rewrites its row, so it
        /// comes last among the stored rows) and makes it current; false when none is deleted.
        /// </summary>
        public async Task<bool> UndoDeleteAsync(Organization organization)
        {
            if (organization == null)
                return false;

            Athlete entity;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                entity = (await _dataAccess.LoadAllAsync(organization.Identification, true)).LastOrDefault(x => x.Deleted);
            }
            finally
            {
                _sync.Release();
            }

            if (entity == null)
                return false;

            entity.ClearDeleted();
            await SaveAsync(entity);
            await UpdateCurrent(entity);
            return true;
        }

        /// <summary>
        /// Stores a copy of the athlete, notes included, in the target organization under a new id
        /// and the given name. The copy is not made current.
        /// </summary>
        public async Task<Athlete> CopyAsync(Athlete source, Organization targetOrganization, string name)
        {
            var target = await CreateAsync(targetOrganization);
            target.CopyValuesFrom(source);
            target.Notes = source.Notes;
            target.Name = name;
            await SaveAsync(target);
            return target;
        }

        /// <summary>
        /// Makes the organization's first athlete current, or a new one when it has none and
        /// orCreate is set; otherwise the current athlete becomes null.
        /// </summary>
        public async Task<Athlete> SelectFirstOrCreate(Organization organization, bool orCreate = true)
        {
            var entity = (await GetAllAsync(organization)).FirstOrDefault();
            if (entity == null && orCreate && organization != null)
                entity = await CreateAsync(organization);

            await UpdateCurrent(entity);
            return Current;
        }

        /// <summary>
        /// True when the sync ran or had nothing to do. With silent a failure is logged and gives
        /// false; without it the failure (e.g. CloudLoginRequiredException) is thrown. Cancelling
        /// stops the wait, not the sync.
        /// </summary>
        public async Task<bool> PerformSyncAsync(CancellationToken? cancelToken = null, bool force = false, bool silent = true)
        {
            try
            {
                var sync = _syncManager.PerformAsync(force: force, silent: false);
                await (cancelToken.HasValue ? sync.WaitAsync(cancelToken.Value) : sync);
                return true;
            }
            catch (Exception e) when (silent && !(e is OperationCanceledException))
            {
                Log.Warning("athlete data sync failed: " + e.Message);
                return false;
            }
        }

        public void PerformSyncInBackground()
        {
            _syncManager.PerformSyncInBackground();
        }

        private async Task<Athlete> LoadAsync(string organizationIdentifier, string athleteIdentifier)
        {
            if (string.IsNullOrEmpty(athleteIdentifier))
                return null;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.GetEntityAsync(new SyncEntityContext(organizationIdentifier, athleteIdentifier), athleteIdentifier);
            }
            finally
            {
                _sync.Release();
            }
        }

        private void RaiseCurrentChanged()
        {
            _eventManager.RaiseEvent(this, EventArgs.Empty, nameof(CurrentChanged));
        }

        private void OnOrganizationChanged(object sender, EventArgs e)
        {
            var org = _organizationManager.Current;
            if (Current != null && (org == null || Current.OrganizationIdentifier != org.Identification))
            {
                Current = null;
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }
        }

        private async Task OnSyncEntityUpdate(SyncEntityUpdateEvent args)
        {
            if (Current == null)
                return;

            // Only updates to the current athlete reload it; a deleted one stops being current.
            if (args.Entity is Athlete athlete && Current.Identification == athlete.Identification)
                await UpdateCurrent(await LoadAsync(Current.OrganizationIdentifier, Current.Identification));
        }


        private readonly OrganizationManager _organizationManager = null;
        private readonly IAthleteDataAccessProvider _dataAccess = null;
        private readonly IEntityAccessProvider _entityAccess = null;
        private readonly IDataSyncManager _syncManager = null;
        private readonly IEventManager _eventManager = null;

        private Athlete _current = null;
        private SemaphoreSlim _sync = new SemaphoreSlim(1, 1);
    }
}
