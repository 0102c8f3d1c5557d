/*
 * Synchronizes the athletes of the current organization with the cloud service in primary mode.
 * GetModifiedEntitiesAsync pulls the athletes changed since the latest stored version, merges each
 * into the matching local entity and attaches the server's handle. UpdateEntitiesAsync pushes
 * local athletes in one POST and maps each per-item result or error back to the sent entity by its
 * index. A Conflict error during an update sets RequiresSyncReset, so the next pull starts from
 * version zero and clears the flag.
 */
using CYMENIA.Common.Diagnostics;
using CYMENIA.Cloud;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.Transform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    internal class RemoteAthleteEntityProvider : BaseRemoteEntityProvider, ISyncEntityProvider<Athlete>
    {
        public RemoteAthleteEntityProvider(
            ICloudManager cloudManager,
            ISyncEntityRepository<Organization> organizationRepository,
            ISyncEntityRepository<Athlete> athleteRepository,
            ISyncEntityRepository<Model.SessionMeta> sessionRepository,
            ISyncEntityRepository<Model.SessionData> dataRepository,
            ISyncEntityNotifier notifier) : base(cloudManager, organizationRepository, athleteRepository, sessionRepository, dataRepository, notifier)
        {
        }

        public string Name => "RemoteAthleteEntityProvider";

        public async Task<Athlete> FindOrCreateAsync(SyncEntityContext context, string entityId, bool orCreate = true)
        {
            // Always completes with null.
            await Task.FromResult(true);
            return null;
        }

        public async Task<SyncEntityDelta<Athlete>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            var response = new List<Athlete>();

            // No organization is current yet (e.g. right after signing in): no athletes to fetch.
            if (!context.HasOrganizationIdentifier)
                return new SyncEntityDelta<Athlete> { Items = response, OnCompleteItem = OnSyncCompleteItemAsync, OnComplete = OnSyncCompleteAsync };

            var organization = await GetOrganizationChecked(context);

            // Example: with organization handle "5", a stored version of 12 requests
            // "organizations/5/athletes/sync/12". After a Conflict the path ends in "/0", and the
            // flag is cleared for later pulls.
            var latestVersion = await _athleteRepository.GetLatestVersionAsync(context, _mode);
            if (RequiresSyncReset)
            {
                RequiresSyncReset = false;
                latestVersion = SyncEntityVersion.ZERO;
            }

            var url = await BuildUrl(organization, null, BuildGetEndPoint(latestVersion));
            var apiData = await GetAsync<SyncAthleteDTO>(url);

            foreach (var apiEntity in apiData.Data)
            {
                var handle = SyncEntityHandle.From(apiEntity.AthleteId.ToString(), apiEntity.VersionTimeStamp);

                // The local athlete found by the server handle, if any, is passed to the transform
                // together with the DTO and the organization.
                var existingEntity = await _athleteRepository.GetEntityFromSyncHandleAsync(_mode, handle);
                var entity = DataTransformer.Transform(apiEntity, organization, existingEntity);
                // The handle is assigned after the transform, so the returned entity carries the
                // server's id and version.
                AssignEntityHandle(entity, apiEntity.AthleteId.ToString(), new SyncEntityVersion(apiEntity.VersionTimeStamp));
                response.Add(entity);
            }

            return new SyncEntityDelta<Athlete>
            {
                Items = response,
                OnCompleteItem = OnSyncCompleteItemAsync,
                OnComplete = OnSyncCompleteAsync,
            };
        }

        public async Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<Athlete> delta)
        {
            try
            {
                // With no items nothing is sent, but the finally block still calls OnComplete.
                if (delta.Items.Any())
                { 
                    var organization = await GetOrganizationChecked(context);

                    var latestVersion = await _athleteRepository.GetLatestVersionAsync(context, _mode);

                    var apiData = new SyncAthleteDTO();
                    // The request carries the latest stored version alongside the entities.
                    apiData.VersionTimeStamp = latestVersion.vts;
                    var organizationeHandle = await GetHandleAsync(organization);
                    // The server's Index values refer to positions in this snapshot, which is also
                    // the order of apiData.Data.
                    var entityList = delta.Items.ToList();
                    foreach (var entity in entityList)
                    {
                        // An athlete without a primary handle falls back to the athlete
                        // repository's lookup.
                        var entityHandle = await GetHandleAsync(entity);
                        var apiEntity = DataTransformer.Transform(entity, entityHandle, organizationeHandle);
                        apiData.Data.Add(apiEntity);
                    }
                    var url = await BuildUrl(organization, null, BuildUpdateEndPoint());
                    var response = await PostAsync<SyncAthleteDTO>(url, apiData);

                    foreach(var apiEntity in response.Data)
                    { 
                        // Index selects the sent entity. A value outside the list throws, and the
                        // catch below then skips all remaining results and errors.
                        var entity = entityList[apiEntity.Index];
                        var entityId = apiEntity.AthleteId.ToString();
                        var entityVersion = new SyncEntityVersion(apiEntity.VersionTimeStamp);

                        // As in ProcessUpdateResponse, the handle is set before the result is
                        // reported.
                        AssignEntityHandle(entity, entityId, entityVersion);

                        // Merge, Accept, Create and Delete all count as ACCEPTED; only other codes
                        // are REJECTED.
                        if (apiEntity.ResultCode == EntityResultCode.Merge)
                        {
                            await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                        }
                        else if (apiEntity.ResultCode == EntityResultCode.Accept || 
                                 apiEntity.ResultCode == EntityResultCode.Create)
                        {
                            await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                        }
                        else if (apiEntity.ResultCode == EntityResultCode.Delete)
                        {
                            if (entity.Deleted) 
                            {
                                await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                            } else
                            {
                                await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                            }
                        }
                        else
                        { 
                            await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                        }
                    }
                    foreach(var apiError in response.Error)
                    {
                        var entity = entityList[apiError.Index];

                        // NotFound drops the primary handle and Conflict requests a reset; every
                        // error is then reported as REJECTED.
                        if (apiError.Code == EntityErrorCode.NotFound)
                        {
                            ClearEntityHandle(entity);
                        } else
                        if (apiError.Code == EntityErrorCode.Conflict)
                        {
                            RequiresSyncReset = true;
                        }

                        await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                    }

                }
            }
            catch (Exception e) // if remote changes fail don;t block local changes failing
            {
                // Any failure in the steps above is logged as a warning and not rethrown.
                Log.Warning("remote service error " + e.Message);
            }
            finally
            {
                // Runs on success, failure and empty input alike, so OnComplete runs exactly once
                // per call.
                await delta.OnComplete();
            }
        }

        protected override SyncEntityHandle CreateSyncEntityHandleForDTO(EntityDTO dto)
        {
            // The cast expects an AthleteDTO; any other DTO type throws InvalidCastException.
            return SyncEntityHandle.From(((AthleteDTO)dto).AthleteId.ToString(), dto.VersionTimeStamp);
        }

        protected string BuildGetEndPoint(SyncEntityVersion latestVersion)
        {
            // Example: version 12 gives "/athletes/sync/12", and a reset gives "/athletes/sync/0".
            return "/athletes/sync/" + latestVersion.vts.ToString();
        }

        protected string BuildUpdateEndPoint()
        {
            return "/athletes/sync";
        }

        private async Task OnSyncCompleteItemAsync(Athlete entity, SyncResult result)
        {
            // Unlike the base class's handler, this one does not catch notifier errors; they
            // propagate to whoever invokes OnCompleteItem.
            await _notifier.NotifyEntityUpdateAsync(entity, result);
        }

        private async Task OnSyncCompleteAsync()
        {
            // Nothing is done when a delta completes.
            await Task.FromResult(true);
        }
    }
}
