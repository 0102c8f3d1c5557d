/*
 * Pulls session measurement data from the remote service and pushes local changes back to it,
 * converting between API DTOs and SessionData entities through DataTransformer.
 * GetModifiedEntitiesAsync asks for everything newer than the latest SessionData version stored
 * locally and returns it as a delta. UpdateEntitiesAsync posts a delta's items and reports each
 * item's outcome through the delta's OnCompleteItem callback. Both kinds of delta carry this
 * class's callbacks, which forward per-item results to the notifier. The RequiresSyncReset flag
 * links the two: a Conflict error during an update sets it, and the next fetch then starts over
 * from version zero instead of the stored latest version.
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
    /// Each SessionData is keyed remotely by its session's id. Its handles are built from SessionId
    /// and the reply's VersionTimeStamp, both when fetching and when assigning versions after a
    /// post.
    /// </summary>
    internal class RemoteSessionDataEntityProvider : BaseRemoteEntityProvider, ISyncEntityProvider<SessionData>
    {
        public RemoteSessionDataEntityProvider(CYMENIA.Cloud.ICloudManager cloudManager,
                                               ISyncEntityRepository<CYMENIA.Data.Organization> organizationRepository,
                                               ISyncEntityRepository<CYMENIA.Data.Athlete> athleteRepository,
                                               ISyncEntityRepository<CYMENIA.Data.Model.SessionMeta> sessionRepository,
                                               ISyncEntityRepository<CYMENIA.Data.Model.SessionData> dataRepository,
                                               ISyncEntityNotifier notifier)
         : base(cloudManager, organizationRepository, athleteRepository, sessionRepository, dataRepository, notifier)
        {
        }

        /** ISyncEntityProvider interface */

        public string Name { get => "RemoteSessionDataEntityProvider"; }

        public async Task<SessionData> FindOrCreateAsync(SyncEntityContext context, string entityId, bool orCreate = true)
        {
            await Task.FromResult(true);
            var entity = default(SessionData);

            return entity;
        }

        /**
         * Select entities with versionTimeStamp > entity.handle.deviceVts.
         */
        public async Task<SyncEntityDelta<SessionData>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            // No athlete is current yet (e.g. a new organization): no sessions to fetch.
            if (!context.HasAthleteIdentifier)
                return new SyncEntityDelta<SessionData>() { Items = new List<SessionData>(), OnCompleteItem = OnSyncCompleteItemAsync, OnComplete = OnSyncCompleteAsync };

            var organization = await GetOrganizationChecked(context);
            var athlete = await GetAthleteChecked(context);

            // The newest SessionData version already stored sets the lower bound of the fetch, so
            // the server is asked only for items after it.
            var latestVersion = await this._sessionDataRepository.GetLatestVersionAsync(context, _mode);
            // A pending reset from an earlier Conflict reply in UpdateEntitiesAsync overrides that
            // bound only once, because the flag is cleared here before fetching from ZERO.
            if (RequiresSyncReset) {
                RequiresSyncReset = false;
                latestVersion = SyncEntityVersion.ZERO;
            }

            // For example, a stored latest vts of 1500 gives the endpoint /measurement/sync/1500,
            // which BuildUrl then scopes to this organization and athlete.
            var url = await BuildUrl(organization, athlete, BuildGetEndPoint(latestVersion));
            var apiData = await this.GetAsync<SyncAthleteSessionDataDTO>(url);

            var modifiedEntities = new List<SessionData>();
            // Items are taken in ascending VersionTimeStamp order. Together with the break below,
            // the delta holds only the items before the first one whose session is not known
            // locally: with timestamps 10, 20 and 30 and no local session for 20, only 10 is
            // returned.
            foreach (var apiSessionData in apiData.Data.OrderBy(x => x.VersionTimeStamp)) {

                // find the associated session
                var handle = SyncEntityHandle.From(apiSessionData.SessionId.ToString(), apiSessionData.VersionTimeStamp);
                // The handle is keyed by SessionId, the same key used for SessionMeta handles, so
                // this finds the session the data belongs to.
                var session = await _sessionRepository.GetEntityFromSyncHandleAsync(_mode, handle); // this includes the handle from the session versionTimeStamp etc
                if (session == null) {
                    break;
                }

                // find existing SessionData for SessionMeta
                var entity = await _sessionDataRepository.GetEntityFromSyncHandleAsync(_mode, handle);

                // transform
                var obj = DataTransformer.Transform(apiSessionData, session, entity);

                // The returned entity is stamped with the server's SessionId and VersionTimeStamp,
                // the same pair used to look it up above.
                AssignEntityHandle(obj, apiSessionData.SessionId.ToString(), new SyncEntityVersion(apiSessionData.VersionTimeStamp));
                modifiedEntities.Add(obj);
            }

            return new SyncEntityDelta<SessionData>()
            {
                Items = modifiedEntities,
                OnCompleteItem = OnSyncCompleteItemAsync,
                OnComplete = OnSyncCompleteAsync
            };
        }

        /**
         * Update/Create entities to remote endpoint
         **/

        public async Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<SessionData> delta)
        {
            // Everything below runs inside try/finally, so OnComplete is awaited once per call
            // whether the delta is empty, the post succeeds, or an exception is thrown and logged.
            try {
                if (delta.Items.Any()) {

                    var organization = await GetOrganizationChecked(context);
                    var athlete = await GetAthleteChecked(context);
                    // This value is sent as the request's VersionTimeStamp and is read before any
                    // reply version is assigned.
                    var latestVersion = await this._sessionDataRepository.GetLatestVersionAsync(context, _mode);

                    // transformation requires other entities 
                    var organizationModel = await _organizationRepository.GetEntityAsync(context, organization.Identification);
                    // The organization handle is resolved once and shared by every item's
                    // transform.
                    var organizationHandle = await GetHandleAsync(organizationModel);

                    var apiData = new SyncAthleteSessionDataDTO();

                    // Reply with latest version timestamp
                    apiData.VersionTimeStamp = latestVersion.vts;

                    // The sentList index is what the server echoes back as result.Index, so it must
                    // keep the order of the items as sent.
                    var entityList = delta.Items.ToList();
                    var sentList = new List<SessionData>();
                    foreach (var entity in entityList) {
                        var handle = await GetHandleAsync(entity);

                        // find athlete for session
                        var sessionModel = await _sessionRepository.GetEntityAsync(context, entity.Identification);
                        var sessionHandle = await GetHandleAsync(sessionModel);

                        // The SessionMeta is looked up with the SessionData's own Identification,
                        // and its AthleteForSession supplies the athlete whose handle goes into
                        // the DTO.
                        var athleteModel = await _athleteRepository.GetEntityAsync(context, sessionModel.AthleteForSession.Identification);
                        var athleteHandle = await GetHandleAsync(athleteModel);

                        // The DTO's SessionId, AthleteId and OrganizationId are checked right
                        // after this, and any value that is zero or negative drops the item.
                        var sessionDataDto = DataTransformer.Transform(entity, handle, organizationHandle, sessionHandle, athleteHandle);

                        // check mandatory (and assigned) fields: SessionId, AthleteId, OrganizationId
                        if (sessionDataDto.SessionId <= 0 || sessionDataDto.AthleteId <= 0 || sessionDataDto.OrganizationId <= 0) {
                            // A skipped item is left out of both apiData.Data and sentList and
                            // gets no OnCompleteItem call in this run. For example, with items A,
                            // B and C where B lacks an AthleteId, sentList is [A, C] and a reply
                            // Index of 1 means C.
                            continue;
                        }
                        apiData.Data.Add(sessionDataDto);
                        sentList.Add(entity);
                    }

                    // Syncronise with remote
                    var url = await BuildUrl(organization, athlete, BuildUpdateEndPoint());
                    // If every item was skipped, a request with an empty Data list is still
                    // posted.
                    var response = await this.PostAsync<SyncAthleteSessionDataDTO>(url, apiData);

                    // Handle replies with merge data
                    foreach (var result in response.Data) {
                        // Assumes every reply index is within sentList; an out-of-range index
                        // throws and is only logged.
                        var entity = sentList[result.Index];
                        // The reply's SessionId and VersionTimeStamp become the entity's handle,
                        // tying it to the server's id and version.
                        var versionHandle = result.SessionId.ToString();
                        var version = new SyncEntityVersion(result.VersionTimeStamp);

                        AssignEntityHandle(entity, versionHandle, version);

                        // Merge, Accept, Create and Delete all end in ACCEPTED, and any other
                        // result code ends in REJECTED.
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

                    // Every error entry ends in REJECTED for its item; the code only decides what
                    // else happens before that.
                    foreach (var result in response.Error) {
                        var entity = sentList[result.Index];
                        if (result.Code == EntityErrorCode.NotFound) {
                            // A NotFound error drops the entity's sync handle, discarding its link
                            // to the server id and version.
                            ClearEntityHandle(entity);
                        } else if (result.Code == EntityErrorCode.Conflict) {
                            // the server is unable to merge, tell the client to reset their version
                            RequiresSyncReset = true;
                        }
                        await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                    }
                }
            } catch (Exception ex) {
                // Only the message is logged and the exception is not rethrown, so the caller sees
                // a normal completion, and items not yet reported get no OnCompleteItem call.
                Log.Warning($"remote service error {ex.Message}");
            } finally {
                await delta.OnComplete();
            }
        }

        protected override SyncEntityHandle CreateSyncEntityHandleForDTO(EntityDTO dto)
        {
            // The cast requires the DTO to be an AthleteSessionDataDTO. The handle uses the
            // session's id, matching the handles built in GetModifiedEntitiesAsync.
            return SyncEntityHandle.From(((AthleteSessionDataDTO)dto).SessionId.ToString(), dto.VersionTimeStamp);
        }

        /**
         * api utilities
         */
        protected string BuildGetEndPoint(SyncEntityVersion latestVersion)
        {
            // The vts is placed in the path as the lower bound of the versions to return.
            return $"/measurement/sync/{latestVersion.vts}";
        }

        protected string BuildUpdateEndPoint()
        {
            return $"/measurement/sync";
        }

        protected async Task OnSyncCompleteItemAsync(SessionData entity, SyncResult result)
        {
            // This is installed as OnCompleteItem on every delta this class returns, so each
            // per-item result reaches the notifier.
            await _notifier.NotifyEntityUpdateAsync(entity, result);
        }

        protected async Task OnSyncCompleteAsync()
        {
            await Task.FromResult(true);
        }
    }
}
