/*
 * Synchronizes SessionMeta entities with the remote athleteSessions endpoints.
 * GetModifiedEntitiesAsync fetches sessions newer than the latest stored SessionMeta version,
 * resolves each session's athlete from its AthleteId, and builds entities through DataTransformer.
 * UpdateEntitiesAsync posts every item in a delta and reports per-item outcomes through the
 * delta's callbacks. A Conflict error sets RequiresSyncReset, which makes the next fetch start
 * from version zero. Reply entries point back at the sent items by index, so the posted list and
 * entityList share one order.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Data.Model;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using System.Threading.Tasks;
using System.Linq;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.Transform;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    /// <summary>
    /// Session handles are keyed by SessionId; the SessionData provider looks up these same handles
    /// to attach measurement data to a session.
    /// </summary>
    internal class RemoteSessionMetaEntityProvider : BaseRemoteEntityProvider, ISyncEntityProvider<SessionMeta>
    {
        public RemoteSessionMetaEntityProvider(CYMENIA.Cloud.ICloudManager cloudManager,
                                               ISyncEntityRepository<CYMENIA.Data.Organization> organizationRepository,
                                               ISyncEntityRepository<CYMENIA.Data.Athlete> athleteRepository,
                                               ISyncEntityRepository<CYMENIA.Data.Model.SessionMeta> sessionRepository,
                                               ISyncEntityRepository<CYMENIA.Data.Model.SessionData> dataRepository,
                                               ISyncEntityNotifier notifier)
         : base(cloudManager, organizationRepository, athleteRepository, sessionRepository, dataRepository, notifier)
        {
        }

        /** ISyncEntityProvider interface */

        public string Name { get => "RemoteSessionMetaEntityProvider"; }

        public async Task<SessionMeta> FindOrCreateAsync(SyncEntityContext context, string entityId, bool orCreate = true)
        {
            await Task.FromResult(true);
            var entity = default(SessionMeta);

            return entity;
        }

        /**
         * Select entities with versionTimeStamp > entity.handle.deviceVts.
         */
        public async Task<SyncEntityDelta<SessionMeta>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            // No athlete is current yet (e.g. a new organization): no sessions to fetch.
            if (!context.HasAthleteIdentifier)
                return new SyncEntityDelta<SessionMeta>() { Items = new List<SessionMeta>(), OnCompleteItem = OnSyncCompleteItemAsync, OnComplete = OnSyncCompleteAsync };

            var organization = await GetOrganizationChecked(context);
            var athlete = await GetAthleteChecked(context);

            // Only SessionMeta versions bound this fetch; SessionData versions are read separately
            // by the data provider.
            var latestVersion = await this._sessionRepository.GetLatestVersionAsync(context, _mode);
            // The reset is consumed here: the flag is cleared and this one fetch restarts from
            // ZERO after a Conflict in UpdateEntitiesAsync.
            if(RequiresSyncReset) {
                RequiresSyncReset = false;
                latestVersion = SyncEntityVersion.ZERO;
            }

            // With a stored vts of 1500, the endpoint is /athleteSessions/sync/1500 before
            // BuildUrl scopes it to the organization and athlete.
            var url = await BuildUrl(organization, athlete, BuildGetEndPoint(latestVersion));
            var apiData = await this.GetAsync<SyncAthleteSessionDTO>(url);

            var modifiedEntities = new List<SessionMeta>();
            // Items are processed in the order the server returns them, and none are skipped.
            foreach (var apiSessionData in apiData.Data) {

                // find the existing athlete for session
                var athleteHandle = SyncEntityHandle.From(apiSessionData.AthleteId.ToString(), 0); // the date does not matter for athlete
                // The athlete must already exist locally, because its Identification is read
                // unconditionally in the transform below.
                var existingAthlete = await _athleteRepository.GetEntityFromSyncHandleAsync(_mode, athleteHandle);

                // find existing for SessionMeta
                var handle = SyncEntityHandle.From(apiSessionData.SessionId.ToString(), apiSessionData.VersionTimeStamp);
                // A null result means no local SessionMeta exists for this SessionId yet, and it
                // is still passed to Transform.
                var entity = await _sessionRepository.GetEntityFromSyncHandleAsync(_mode, handle); // this includes the handle from the session versionTimeStamp etc

                // transform
                var obj = DataTransformer.Transform(apiSessionData, organization.Identification, existingAthlete.Identification, entity);

                // The entity is stamped with the server's SessionId and version, the same pair
                // used in the lookup above.
                AssignEntityHandle(obj, apiSessionData.SessionId.ToString(), new SyncEntityVersion(apiSessionData.VersionTimeStamp));
                modifiedEntities.Add(obj);
            }

            return new SyncEntityDelta<SessionMeta>()
            {
                Items = modifiedEntities,
                OnCompleteItem = OnSyncCompleteItemAsync,
                OnComplete = OnSyncCompleteAsync
            };
        }

        /**
         * Update/Create entities to remote endpoint
         **/

        public async Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<SessionMeta> delta)
        {
            try {
                // The try/finally awaits OnComplete once per call, even for an empty delta or a
                // logged failure.
                if (delta.Items.Any()) {

                    var organization = await GetOrganizationChecked(context);
                    var athlete = await GetAthleteChecked(context);
                    // This value is sent as the request's VersionTimeStamp.
                    var latestVersion = await this._sessionRepository.GetLatestVersionAsync(context, _mode);

                    // POST payload
                    var apiData = new SyncAthleteSessionDTO();
                    // Reply with latest version timestamp
                    apiData.VersionTimeStamp = latestVersion.vts;

                    // transformation requires other entities 
                    var organizationHandle = await GetHandleAsync(organization);                    

                    var entityList = delta.Items.ToList();
                    // Every item is sent with no field check, so positions in entityList equal the
                    // positions in apiData.Data that the server's Index values refer to; for
                    // example, Index 2 is the third item of the delta.
                    foreach (var entity in entityList) {
                        var handle = await GetHandleAsync(entity);
                        // The athlete comes from the session's own AthleteForSession link.
                        var athleteModel = await _athleteRepository.GetEntityAsync(context, entity.AthleteForSession.Identification);
                        var athleteHandle = await GetHandleAsync(athleteModel);

                        var sessionMetaDto = DataTransformer.Transform(entity, handle, athleteHandle, organizationHandle);

                        apiData.Data.Add(sessionMetaDto);
                    }

                    // Syncronise with remote
                    var url = await BuildUrl(organization, athlete, BuildUpdateEndPoint());
                    // Both the Data and Error lists of the reply are indexed against entityList.
                    var response = await this._cloudManager.PostAsync<SyncAthleteSessionDTO>(url, apiData);

                    // Handle replies with merge data (fixup versions)
                    foreach (var result in response.Data) {
                        // An Index outside entityList throws, and the catch below only logs it.
                        var entity = entityList[result.Index];
                        var versionHandle = result.SessionId.ToString();
                        var version = new SyncEntityVersion(result.VersionTimeStamp);

                        // The server's SessionId and version are assigned before reporting, so the
                        // session is then found by that id and version.
                        AssignEntityHandle(entity, versionHandle, version);

                        // Merge, Accept, Create and Delete end in ACCEPTED, and other codes end in
                        // REJECTED.
                        if (result.ResultCode == EntityResultCode.Merge) {
                            await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                        } else if (result.ResultCode == EntityResultCode.Accept || result.ResultCode == EntityResultCode.Create) {
                            await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                        } else if (result.ResultCode == EntityResultCode.Delete) {
                            if (entity.Deleted) {
                                await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                            } else {
                                await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                            }
                        } else {
                            await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                        }
                    }

                    // Every error entry ends in REJECTED, after any handle clearing or setting of
                    // the reset flag.
                    foreach (var result in response.Error) {
                        var entity = entityList[result.Index];
                        if (result.Code == EntityErrorCode.NotFound) {
                            // if remote cannot find the entity this is usually a FK failure
                            ClearEntityHandle(entity);
                        } else if (result.Code == EntityErrorCode.Conflict) {
                            // the server is unable to merge, tell the client to reset their version
                            RequiresSyncReset = true;
                        }
                        await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                    }
                }
            } catch(Exception ex) {
                // The exception is logged and not rethrown, and items not yet reached get no
                // OnCompleteItem call.
                Log.Warning($"remote service error {ex.Message}");
            } finally { 
                await delta.OnComplete();
            }
        }

        protected override SyncEntityHandle CreateSyncEntityHandleForDTO(EntityDTO dto)
        {
            // The cast requires an AthleteSessionDTO, and the handle pairs SessionId with the
            // DTO's version, as in the fetch.
            return SyncEntityHandle.From(((AthleteSessionDTO)dto).SessionId.ToString(), dto.VersionTimeStamp);
        }

        /**
         * api utilities
         */
        protected string BuildGetEndPoint(SyncEntityVersion latestVersion)
        {
            // The vts in the path is the lower bound for the returned sessions.
            return $"/athleteSessions/sync/{latestVersion.vts}";
        }

        protected string BuildUpdateEndPoint()
        {
            return $"/athleteSessions/sync";
        }

        private async Task OnSyncCompleteItemAsync(SessionMeta entity, SyncResult result)
        {
            // Forwards each per-item result from a delta this class built to the notifier.
            await _notifier.NotifyEntityUpdateAsync(entity, result);
        }

        private async Task OnSyncCompleteAsync()
        {
            await Task.FromResult(true);
        }
    }
}
