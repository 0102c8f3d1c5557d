/*
 * Holds the cloud manager, the four entity repositories and the notifier that each remote provider
 * shares, along with the common steps of a sync round. Initialization awaits InitializeAsync on
 * each repository that implements IInitializable, in the order organization, athlete, session,
 * session data. Reads and writes go through GetAsync and PostAsync, which bound each call by
 * SyncConstants.SYNC_TIMEOUT. The RequiresSyncReset flag links the steps: a Conflict in an update
 * result sets it, and the next version lookup then starts from SyncEntityVersion.ZERO. Derived
 * classes supply CreateSyncEntityHandleForDTO, which ProcessUpdateResponse uses to read the remote
 * id and version from a result.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    /// <summary>
    /// Shared base for the cloud providers: it resolves sync handles, builds request URLs, sends
    /// requests with the sync timeout and matches per-item server results back to sent entities.
    /// </summary>
    internal abstract partial class BaseRemoteEntityProvider  : BaseInitializable
    {
        /// <summary>
        /// Shared with the derived providers: the repositories resolve handles, entities and
        /// versions, and the notifier receives per-item results.
        /// </summary>
        protected readonly ICloudManager _cloudManager;
        protected readonly ISyncEntityRepository<Organization> _organizationRepository;
        protected readonly ISyncEntityRepository<Athlete> _athleteRepository;
        protected readonly ISyncEntityRepository<Model.SessionData> _sessionDataRepository;
        protected readonly ISyncEntityRepository<Model.SessionMeta> _sessionRepository;
        protected readonly ISyncEntityNotifier _notifier;

        /// <summary>
        /// The handle (remote id and version) that a server result names.
        /// </summary>
        protected abstract SyncEntityHandle CreateSyncEntityHandleForDTO(EntityDTO dto);

        /// <summary>
        /// Initialized to Primary, so handle lookups below use SyncHandlePrimary and ask the
        /// repositories for primary handles.
        /// </summary>
        protected readonly SyncEntityProviderMode _mode = SyncEntityProviderMode.Primary;

        public BaseRemoteEntityProvider(ICloudManager cloudManager,
            ISyncEntityRepository<Organization> organizationRepository,
            ISyncEntityRepository<Athlete> athleteRepository,
            ISyncEntityRepository<Model.SessionMeta> sessionRepository,
            ISyncEntityRepository<Model.SessionData> sessionDatarepository,
            ISyncEntityNotifier notifier)
        {
            _cloudManager = cloudManager;
            _organizationRepository = organizationRepository;
            _athleteRepository = athleteRepository;
            _sessionRepository = sessionRepository;
            _sessionDataRepository = sessionDatarepository;
            _notifier = notifier;
        }

        /// <summary>
        /// Set by a Conflict error. The derived providers clear it when they next read modified
        /// entities, whereas GetLatestVersionAsync only reads it.
        /// </summary>
        protected bool RequiresSyncReset { get; set; }

        /// <summary>
        /// Repositories that do not implement IInitializable are used as they are.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            if (_organizationRepository is IInitializable)
            {
                await ((IInitializable)_organizationRepository).InitializeAsync();
            }
            if (_athleteRepository is IInitializable)
            {
                await ((IInitializable)_athleteRepository).InitializeAsync();
            }
            if (_sessionRepository is IInitializable)
            {
                await ((IInitializable)_sessionRepository).InitializeAsync();
            }
            if (_sessionDataRepository is IInitializable)
            {
                await ((IInitializable)_sessionDataRepository).InitializeAsync();
            }
        }

        protected async Task<SyncEntityHandle?> GetHandleAsync(ISyncEntity item)
        {
            // The entity's own handle for the current mode is used first; only when it has none is
            // the repository for its runtime type asked.
            if (_mode == SyncEntityProviderMode.Primary)
            {
                if (item.SyncHandlePrimary != null)
                {
                    return item.SyncHandlePrimary;
                }
            } else
            if (_mode == SyncEntityProviderMode.Secondary)
            {
                if (item.SyncHandleSecondary != null)
                {
                    return item.SyncHandleSecondary;
                }
            }
            if (item is Model.SessionData)
            {
                return await _sessionDataRepository.GetSyncHandleAsync(_mode, (Model.SessionData)item);
            }
            if (item is Model.SessionMeta)
            {
                return await _sessionRepository.GetSyncHandleAsync(_mode, (Model.SessionMeta)item);
            }
            if (item is Athlete)
            {
                return await _athleteRepository.GetSyncHandleAsync(_mode, (Athlete)item);
            }
            if (item is Organization)
            {
                return await _organizationRepository.GetSyncHandleAsync(_mode, (Organization)item);
            }
            // Reached for any entity that is none of the four repository types.
            throw new NotSupportedException();
        }

        protected void AssignEntityHandle(ISyncEntity entity, String remoteId, SyncEntityVersion version)
        {
            // Always sets the primary handle, whatever _mode is.
            entity.SyncHandlePrimary = new SyncEntityHandle(remoteId, version);
        }

        protected void AssignEntityHandle(ISyncEntity entity, SyncEntityHandle handle)
        {
            entity.SyncHandlePrimary = handle;
        }

        protected void ClearEntityHandle(ISyncEntity entity)
        {
            entity.SyncHandlePrimary = null;
        }

        /// <summary>
        /// Example: organization handle "5", path "/athletes/sync/0" and athlete handle "9" give
        /// "organizations/5/athletes/sync/0?athleteId=9"; a query parameter ("since", 5) adds
        /// "&amp;since=5". A null or unresolved handle just leaves out its segment.
        /// </summary>
        protected async Task<String> BuildUrl(Organization organization, Athlete athlete, string path, params KeyValuePair<string, object>[] queryParams)
        {
            String url = "organizations";
            // A null organization, or one without a handle, puts the path directly after
            // "organizations", for example "organizations/sync/0" from the organization provider.
            if (organization != null)
            {
                var organizationHandle = await _organizationRepository.GetSyncHandleAsync(_mode, organization);
                if (organizationHandle != null)
                {
                    url += "/" + organizationHandle.Value.Id;
                }
            }
            url += path;
            if (athlete != null)
            {
                var athleteHandle = await _athleteRepository.GetSyncHandleAsync(_mode, athlete);
                if (athleteHandle != null)
                {
                    url += "?athleteId=" + athleteHandle.Value.Id;
                }
            }
            // Null or empty queryParams add nothing.
            if (queryParams != null && queryParams.Any())
            {
                foreach (var kvp in queryParams)
                {
                    // The first parameter opens the query with "?" unless athleteId already did;
                    // later ones are joined with "&".
                    url += url.Contains("?") ? "&" : "?";
                    url += String.Format("{0}={1}", kvp.Key, kvp.Value);
                }
            }
            return url;
        }

        protected async Task<T> GetAsync<T>(string url)
        {
            var tokenSource = new CancellationTokenSource();
            // Each request gets its own token source, so the 16-second limit counts from this
            // call.
            tokenSource.CancelAfter(SyncConstants.SYNC_TIMEOUT);
            return await _cloudManager.GetAsync<T>(url, tokenSource.Token);
        }

        protected async Task<T> PostAsync<T>(string url, Object content)
        {
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(SyncConstants.SYNC_TIMEOUT);
            return await _cloudManager.PostAsync<T>(url, content, tokenSource.Token);
        }

        protected async Task<Organization> GetOrganizationChecked(SyncEntityContext context)
        {
            // Throws InvalidOperationException instead of returning null, so callers can use the
            // result directly; the message names the identifier that was not found.
            var organization = await _organizationRepository.GetEntityAsync(context, context.OrganizationIdentifier);
            if (organization == null)
            {
                throw new InvalidOperationException("organization null in context id:" + context.OrganizationIdentifier);
            }
            return organization;
        }

        protected async Task<Athlete> GetAthleteChecked(SyncEntityContext context)
        {
            // Same check as GetOrganizationChecked, for the athlete named by
            // context.AthleteIdentifier.
            var athlete = await _athleteRepository.GetEntityAsync(context, context.AthleteIdentifier);
            if (athlete == null)
            {
                throw new InvalidOperationException("athlete null in context id:" + context.AthleteIdentifier);
            }
            return athlete;
        }

        protected SyncEntityVersion GetCachedLatestVersion<T>(SyncEntityContext context) where T : ISyncEntity
        {
            // Reads the version cached in the context's SyncState for entity type T, without
            // asking the repository.
            return context.SyncState.GetCachedVersion<T>();
        }

        protected async Task<SyncEntityVersion> GetLatestVersionAsync<T>(SyncEntityContext context, ISyncEntityRepository<T> entityRepository) where T : ISyncEntity
        {
            SyncEntityVersion latestVersion;
            // A pending reset forces version zero; the flag stays set here.
            if (RequiresSyncReset)
            {
                latestVersion = SyncEntityVersion.ZERO;
            }
            else
            {
                latestVersion = await entityRepository.GetLatestVersionAsync(context, _mode);
            }

            return latestVersion;
        }

        protected bool RequestModifiedEntitiesRequired(SyncEntityVersion latestVersion, SyncEntityVersion cachedVersion)
        {
            // Example: latest 7 and cached 7 give false; latest 7 and cached 5, or a latest of 0
            // or -1, give true.
            return latestVersion.IsZeroOrInvalid || latestVersion != cachedVersion;
        }

        protected async Task ProcessUpdateResponse<T>(EntityDTO item, IList<T> entityList, SyncEntityDelta<T> delta) where T : ISyncEntity
        {
            try
            {
                // Index is the position of the entity in the list that was posted, so a missing
                // result or an out-of-range Index is logged and skipped.
                if(item == null || item.Index < 0 || item.Index >= entityList.Count)
                {
                    Log.Error("failed to find matching entity by response index");
                    return;
                }

                if(entityList[item.Index] == null)
                {
                    Log.Error("matching entity by response index is null");
                    return;
                }

                var entity = entityList[item.Index];
                var handle = this.CreateSyncEntityHandleForDTO(item);
                // The server's id and version are stored on the entity before it is reported, so
                // the handle is already set when OnCompleteItem runs.
                this.AssignEntityHandle(entity, handle);

                // Merge, Accept, Create and Delete all report ACCEPTED, the last whether or not
                // the entity is marked deleted; any other code reports REJECTED.
                if(item.ResultCode == EntityResultCode.Merge)
                {
                    await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                }
                else if(item.ResultCode == EntityResultCode.Accept || item.ResultCode == EntityResultCode.Create)
                {
                    await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                }
                else if(item.ResultCode == EntityResultCode.Delete)
                {
                    if(entity.Deleted)
                    {
                        await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                    }
                    else
                    {
                        await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                    }
                }
                else
                {
                    //unexpected
                    await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                }

            }
            catch(Exception exc)
            {
                // The exception is logged and not rethrown, so the returned task completes
                // normally.
                Log.Error("failed to process update response. " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Counterpart of ProcessUpdateResponse for per-item errors, with the same index checks and
        /// the same logging of failures.
        /// </summary>
        protected async Task ProcessUpdateResponseError<T>(EntityErrorDTO error, IList<T> entityList, SyncEntityDelta<T> delta) where T : ISyncEntity
        {
            try
            {
                if (error == null || error.Index < 0 || error.Index >= entityList.Count)
                {
                    Log.Error("failed to find matching entity by response error index");
                    return;
                }

                if (entityList[error.Index] == null)
                {
                    Log.Error("matching entity by response error index is null");
                    return;
                }

                var entity = entityList[error.Index];
                if (error.Code == EntityErrorCode.NotFound)
                {
                    // A NotFound error drops the entity's primary handle.
                    this.ClearEntityHandle(entity);                    
                }
                else if (error.Code == EntityErrorCode.Conflict)
                {
                    // A Conflict only sets the reset flag; the entity is still reported as
                    // rejected below.
                    RequiresSyncReset = true;
                }

                // Every error code, including codes not handled above, ends as REJECTED.
                await delta.OnCompleteItem(entity, SyncResult.REJECTED);
            }
            catch (Exception exc)
            {
                Log.Error("failed to process update response error. " + exc.Message, exc);
            }
        }

        protected SyncEntityDelta<T> CreateSyncEntityDelta<T>(IEnumerable<T> items) where T : ISyncEntity
        {
            // Wires each completed item to the notifier through OnSyncCompleteItemAsync;
            // OnComplete is left unset.
            return new SyncEntityDelta<T>
            {
                Items = items,
                OnCompleteItem = OnSyncCompleteItemAsync<T>
            };
        }

        private async Task OnSyncCompleteItemAsync<T>(T entity, SyncResult result) where T : ISyncEntity
        {
            try
            {
                // Notifier failures are logged and swallowed, so a notification error does not
                // abort the processing of responses.
                await _notifier.NotifyEntityUpdateAsync(entity, result);
            }
            catch(Exception exc)
            {
                Log.Error("error during NotifyEntityUpdateAsync. " + exc.Message, exc);
            }
        }
    }
}
