/*
 * Synchronizes organizations with the cloud service in primary mode. It follows the same pull and
 * push steps as the athlete provider, but without a parent organization. Version lookups use
 * SyncEntityContext.Empty, so the stored version is not tied to the context passed in, and the
 * URLs have no organization segment. Update results and errors are matched to the sent entities by
 * index, and a Conflict error sets RequiresSyncReset so the next pull starts from version zero.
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
    internal class RemoteOrganizationEntityProvider : BaseRemoteEntityProvider, ISyncEntityProvider<Organization>
    {
        public RemoteOrganizationEntityProvider(
            ICloudManager cloudManager,
            ISyncEntityRepository<Organization> organizationRepository,
            ISyncEntityRepository<Athlete> athleteRepository,
            ISyncEntityRepository<Model.SessionMeta> sessionRepository,
            ISyncEntityRepository<Model.SessionData> dataRepository,
            ISyncEntityNotifier notifier) : base(cloudManager, organizationRepository, athleteRepository, sessionRepository, dataRepository, notifier)
        {
        }

        public string Name => "RemoteOrganizationEntityProvider";

        public async Task<Organization> FindOrCreateAsync(SyncEntityContext context, string entityId, bool orCreate = true)
        {
            // Always completes with null.
            await Task.FromResult(true);
            return null;
        }

        public async Task<SyncEntityDelta<Organization>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            // Example: a stored version of 8 requests "organizations/sync/8"; with a pending reset
            // it requests "organizations/sync/0" and clears the flag.
            var latestVersion = await _organizationRepository.GetLatestVersionAsync(SyncEntityContext.Empty, _mode);
            if (RequiresSyncReset)
            {
                RequiresSyncReset = false;
                latestVersion = SyncEntityVersion.ZERO;
            }

            var url = await BuildUrl(null, null, BuildGetEndPoint(latestVersion));
            var apiData = await GetAsync<SyncOrganizationDTO>(url);

            var entities = new List<Organization>();
            foreach (var apiEntity in apiData.Data)
            {
                var handle = SyncEntityHandle.From(apiEntity.OrganizationId.ToString(), apiEntity.VersionTimeStamp);

                // The local organization found by the server handle, if any, is passed to the
                // transform together with the DTO.
                var existingEntity = await _organizationRepository.GetEntityFromSyncHandleAsync(_mode, handle);
                var entity = DataTransformer.Transform(apiEntity, existingEntity);
                // Setting the handle after the transform ensures the returned entity carries the
                // server's id and version.
                AssignEntityHandle(entity, apiEntity.OrganizationId.ToString(), new SyncEntityVersion(apiEntity.VersionTimeStamp));
                entities.Add(entity);
            }

            return new SyncEntityDelta<Organization>
            {
                Items = entities,
                OnCompleteItem = OnSyncCompleteItemAsync,
                OnComplete = OnSyncCompleteAsync,
            };
        }

        public async Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<Organization> delta)
        {
            try
            {
                // Empty input sends nothing; OnComplete still runs from the finally block.
                if (delta.Items.Any())
                { 
                    // Read with SyncEntityContext.Empty, as in the pull, so push and pull use the
                    // same stored version.
                    var latestVersion = await _organizationRepository.GetLatestVersionAsync(SyncEntityContext.Empty, _mode);

                    var apiData = new SyncOrganizationDTO();
                    apiData.VersionTimeStamp = latestVersion.vts;
                    // The snapshot fixes the order that the server's Index values refer to.
                    var entityList = delta.Items.ToList();
                    foreach (var entity in entityList)
                    {
                        var entityHandle = await GetHandleAsync(entity);
                        // Organizations are sent with their own handle only; unlike athletes, they
                        // have no parent handle.
                        var apiEntity = DataTransformer.Transform(entity, entityHandle);
                        apiData.Data.Add(apiEntity);
                    }
                    // With no organization, BuildUrl yields "organizations/sync".
                    var url = await BuildUrl(null, null, BuildUpdateEndPoint());
                    var response = await PostAsync<SyncOrganizationDTO>(url, apiData);

                    foreach(var apiEntity in response.Data)
                    { 
                        // An Index outside the sent list throws, and the catch below then skips
                        // the remaining results and errors.
                        var entity = entityList[apiEntity.Index];
                        var entityId = apiEntity.OrganizationId.ToString();
                        var entityVersion = new SyncEntityVersion(apiEntity.VersionTimeStamp);

                        AssignEntityHandle(entity, entityId, entityVersion);

                        // Merge, Accept, Create and Delete all report ACCEPTED, Delete whether or
                        // not the entity is flagged deleted; other codes report REJECTED.
                        if (apiEntity.ResultCode == EntityResultCode.Merge)
                        {
                            await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                        }
                        else
                        if (apiEntity.ResultCode == EntityResultCode.Accept || 
                            apiEntity.ResultCode == EntityResultCode.Create)
                        {
                            await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                        }
                        else
                        if (apiEntity.ResultCode == EntityResultCode.Delete)
                        {
                            if (entity.Deleted) { 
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

                        // NotFound drops the primary handle and Conflict requests a reset; each
                        // error still reports REJECTED.
                        if (apiError.Code == EntityErrorCode.NotFound)
                        {
                            ClearEntityHandle(entity);
                        }
                        else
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
                // Failures are logged as warnings only.
                Log.Warning("remote service error " + e.Message);
            }
            finally
            { 
                // Runs exactly once per call, whether the push succeeded, failed or had nothing to
                // send.
                await delta.OnComplete();
            }
        }

        protected override SyncEntityHandle CreateSyncEntityHandleForDTO(EntityDTO dto)
        {
            // Requires an OrganizationDTO; any other DTO type throws InvalidCastException.
            return SyncEntityHandle.From(((OrganizationDTO)dto).OrganizationId.ToString(), dto.VersionTimeStamp);
        }

        protected string BuildGetEndPoint(SyncEntityVersion latestVersion)
        {
            // Example: version 8 gives "/sync/8", which BuildUrl turns into
            // "organizations/sync/8".
            return "/sync/" + latestVersion.vts.ToString();
        }

        protected string BuildUpdateEndPoint()
        {
            return "/sync";
        }

        private async Task OnSyncCompleteItemAsync(Organization entity, SyncResult result)
        {
            // Notifier errors are not caught here.
            await _notifier.NotifyEntityUpdateAsync(entity, result);
        }

        private async Task OnSyncCompleteAsync()
        {
            // Nothing is done at completion.
            await Task.FromResult(true);
        }
    }
}
