using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    /// <summary>
    /// Shared plumbing for remote providers: handle lookup, URL building, timed requests and
    /// matching per-item server results back to sent entities.
    /// </summary>
    public abstract class BaseRemoteEntityProvider<T, DTO> : BaseInitializable
        where T : ISyncEntity
        where DTO : EntityDTO
    {
        protected readonly ICloudManager _cloudManager;
        protected readonly ISyncEntityRepository<Organization> _organizationRepository;
        protected readonly ISyncEntityRepository<Athlete> _athleteRepository;
        protected readonly ISyncEntityRepository<SessionData> _sessionDataRepository;
        protected readonly ISyncEntityRepository<SessionMeta> _sessionRepository;
        protected readonly ISyncEntityNotifier _notifier;

        protected abstract SyncEntityHandle CreateSyncEntityHandleForDTO(DTO dto);

        /// <summary>
        /// Never assigned elsewhere, so every handle lookup and write here uses the primary slot.
        /// </summary>
        protected readonly SyncEntityProviderMode _mode = SyncEntityProviderMode.Primary;

        public BaseRemoteEntityProvider(
            ICloudManager cloudManager,
            ISyncEntityRepository<Organization> organizationRepository,
            ISyncEntityRepository<Athlete> athleteRepository,
            ISyncEntityRepository<SessionMeta> sessionRepository,
            ISyncEntityRepository<SessionData> sessionDatarepository,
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
        /// Set when the server reports a conflict. While true, GetLatestVersionAsync reports ZERO,
        /// which forces a full modified-entities request.
        /// </summary>
        protected bool RequiresSyncReset { get; set; } = false;

        protected override async Task OnInitializeAsync()
        {
            if (_organizationRepository is IInitializable organizationInitializable)
            {
                await organizationInitializable.InitializeAsync();
            }

            if (_athleteRepository is IInitializable athleteInitializable)
            {
                await athleteInitializable.InitializeAsync();
            }

            if (_sessionRepository is IInitializable sessionInitializable)
            {
                await sessionInitializable.InitializeAsync();
            }

            if (_sessionDataRepository is IInitializable sessionDataInitializable)
            {
                await sessionDataInitializable.InitializeAsync();
            }
        }

        /// <summary>
        /// Prefers the handle already stored on the entity for the current mode. Otherwise it asks
        /// the repository matching the entity's concrete type. Any other type throws
        /// NotSupportedException.
        /// </summary>
        protected async Task<SyncEntityHandle?> GetHandleAsync(ISyncEntity item)
        {
            if (_mode == SyncEntityProviderMode.Primary)
            {
                if (item.SyncHandlePrimary != null)
                {
                    return item.SyncHandlePrimary;
                }
            }
            else if (_mode == SyncEntityProviderMode.Secondary)
            {
                if (item.SyncHandleSecondary != null)
                {
                    return item.SyncHandleSecondary;
                }
            }

            if (item is SessionData data)
            {
                return await _sessionDataRepository.GetSyncHandleAsync(_mode, data);
            }
            else if (item is SessionMeta md)
            {
                return await _sessionRepository.GetSyncHandleAsync(_mode, md);
            }
            else if (item is Athlete at)
            {
                return await _athleteRepository.GetSyncHandleAsync(_mode, at);
            }
            else if (item is Organization og)
            {
                return await _organizationRepository.GetSyncHandleAsync(_mode, og);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Writes only the primary handle slot.
        /// </summary>
        protected void AssignEntityHandle(ISyncEntity entity, string remoteId, SyncEntityVersion version)
        {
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
        /// Path is appended as given, so it must start with "/". With org handle id "42", path
        /// "/athletes", athlete id "7" and ("since", 5), this gives
        /// "organizations/42/athletes?athleteId=7&amp;since=5". If the organization has no handle,
        /// its id segment is left out.
        /// </summary>
        protected async Task<string> BuildUrl(Organization organization, Athlete athlete, string path, params KeyValuePair<string,object>[] queryParams)
        {
            var url = "organizations";

            if (organization != null)
            {
                var orgHandle = await _organizationRepository.GetSyncHandleAsync(_mode, organization);
                if (orgHandle != null)
                {
                    url += "/" + orgHandle.Value.Id;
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

            if (queryParams != null && queryParams.Any())
            {
                foreach (var kvp in queryParams)
                {
                    // The first parameter opens the query string unless athleteId or the path
                    // already did.
                    if (!url.Contains("?"))
                    {
                        url += "?";
                    }
                    else
                    {
                        url += "&";
                    }

                    url += String.Format("{0}={1}", kvp.Key, kvp.Value);                    
                }
                
            }

            return url;
        }

        protected async Task<A> GetAsync<A>(string url)
        {
            // The timeout cancels the token passed to the cloud call.
            var cancelTokenSource = new System.Threading.CancellationTokenSource();
            cancelTokenSource.CancelAfter(Constants.SyncConstants.SYNC_GET_TIMEOUT);
            return await _cloudManager.GetAsync<A>(url, cancelTokenSource.Token);
        }

        protected async Task<A> PostAsync<A>(string url, object content)
        {
            var cancelTokenSource = new System.Threading.CancellationTokenSource();
            cancelTokenSource.CancelAfter(Constants.SyncConstants.SYNC_POST_TIMEOUT);
            return await _cloudManager.PostAsync<A>(url, content, cancelTokenSource.Token);
        }

        /// <summary>
        /// Throws rather than returning null, so callers need no null check.
        /// </summary>
        protected async Task<Organization> GetOrganizationChecked(SyncEntityContext context)
        {
            var organization = await _organizationRepository.GetEntityAsync(context, context.OrganizationIdentifier);
            if (organization == null)
            {
                throw new InvalidOperationException("organization null in context id:" + context.OrganizationIdentifier);
            }

            return organization;
        }

        protected async Task<Athlete> GetAthleteChecked(SyncEntityContext context)
        {
            var athlete = await _athleteRepository.GetEntityAsync(context, context.AthleteIdentifier);
            if (athlete == null)
            {
                throw new InvalidOperationException("athlete null in context id:" + context.AthleteIdentifier);
            }

            return athlete;
        }


        protected SyncEntityVersion GetCachedLatestVersion(SyncEntityContext context)
        {
            return context.SyncState.GetCachedVersion<T>();
        }

        protected async Task<SyncEntityVersion> GetLatestVersionAsync(SyncEntityContext context, ISyncEntityRepository<T> entityRepository)
        {
            SyncEntityVersion latestVersion;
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

        /// <summary>
        /// True when there is no usable local version, or it differs from the server version cached
        /// by the access call.
        /// </summary>
        protected bool RequestModifiedEntitiesRequired(SyncEntityVersion latestVersion, SyncEntityVersion cachedVersion)
        {
            return latestVersion.IsZeroOrInvalid || latestVersion != cachedVersion;
        }

        /// <summary>
        /// The response item's Index points into entityList, the list sent in the request. Bad
        /// indices are logged and skipped.
        /// </summary>
        protected async Task ProcessUpdateResponse(DTO item, IList<T> entityList, SyncEntityDelta<T> delta)
        {
            try
            {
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
                // The handle is stored before notifying, so listeners see the server id and
                // version.
                var handle = this.CreateSyncEntityHandleForDTO(item);
                this.AssignEntityHandle(entity, handle);

                // Merge, Accept, Create and Delete are all reported as accepted. Any other code is
                // rejected.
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
                // Swallowed so one bad item does not stop processing of the remaining responses.
                Log.Error("failed to process update response. " + exc.Message, exc);
            }
        }

        protected async Task ProcessUpdateResponseError(EntityErrorDTO error, IList<T> entityList, SyncEntityDelta<T> delta)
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
                // NotFound drops the stored handle, so the entity no longer refers to a remote
                // record. Conflict flags a sync reset. Every error is reported as rejected.
                if (error.Code == EntityErrorCode.NotFound)
                {
                    this.ClearEntityHandle(entity);                    
                }
                else if (error.Code == EntityErrorCode.Conflict)
                {
                    RequiresSyncReset = true;
                }

                await delta.OnCompleteItem(entity, SyncResult.REJECTED);
            }
            catch (Exception exc)
            {
                Log.Error("failed to process update response error. " + exc.Message, exc);
            }
        }

        protected SyncEntityDelta<T> CreateSyncEntityDelta(IEnumerable<T> items)
        {
            return new SyncEntityDelta<T>
            {
                Items = items,
                OnCompleteItem = OnSyncCompleteItemAsync
            };
        }

        /// <summary>
        /// Notifier failures are logged only, so they cannot abort response processing.
        /// </summary>
        private async Task OnSyncCompleteItemAsync(T entity, SyncResult result)
        {
            try
            {
                await _notifier.NotifyEntityUpdateAsync(entity, result);
            }
            catch(Exception exc)
            {
                Log.Error("error during NotifyEntityUpdateAsync. " + exc.Message, exc);
            }
        }
    }
}
