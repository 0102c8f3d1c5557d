/*
 * Decides whether the user may create, read, update or delete a synced entity by asking the cloud
 * which rights they hold. Each check maps the entity to an organization and athlete, turns those
 * local identifiers into remote ids through each repository's sync handle, fetches the access sync
 * state for that pair and picks the matching grant. GetAllAccessAsync sends the same request but
 * returns every grant and refills the context's cached versions for organizations, athletes,
 * session metadata and session data. Initialization also initializes both repositories when they
 * support it. Every cloud request is cancelled after the sync timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    public class RemoteEntityAccessProvider : BaseInitializable, IEntityAccessProvider
    {
        protected readonly ICloudManager _cloudManager;
        protected readonly ISyncEntityRepository<Organization> _organizationRepository;
        protected readonly ISyncEntityRepository<Athlete> _athleteRepository;

        /// <summary>
        /// Always Primary here, so remote ids come from each entity's primary sync handle.
        /// </summary>
        protected readonly SyncEntityProviderMode _mode = SyncEntityProviderMode.Primary;

        public RemoteEntityAccessProvider(
            ICloudManager cloudManager,
            ISyncEntityRepository<Organization> organizationRepository,
            ISyncEntityRepository<Athlete> athleteRepository)
        {
            _cloudManager = cloudManager;
            _organizationRepository = organizationRepository;
            _athleteRepository = athleteRepository;
        }

        /// <summary>
        /// Organizations are initialized before athletes, one after the other.
        /// </summary>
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
        }

        #region IEntityAccessProvider

        /// <summary>
        /// Each Can method recomputes the rights, so every call repeats the repository lookups and
        /// at most one cloud request; HasFlag is true only when every bit of the asked right is
        /// set.
        /// </summary>
        public async Task<bool> CanCreateAsync(ISyncEntity entity)
        {
            return (await GetAccessAsync(entity)).HasFlag(EntityAccess.Create);
        }

        public async Task<bool> CanReadAsync(ISyncEntity entity)
        {
            return (await GetAccessAsync(entity)).HasFlag(EntityAccess.Read);
        }

        public async Task<bool> CanUpdateAsync(ISyncEntity entity)
        {
            return (await GetAccessAsync(entity)).HasFlag(EntityAccess.Update);
        }

        public async Task<bool> CanDeleteAsync(ISyncEntity entity)
        {
            return (await GetAccessAsync(entity)).HasFlag(EntityAccess.Delete);
        }

        /// <summary>
        /// Asks the cloud for the rights on the entity's organization and athlete. An organization
        /// reads its "-" record; athletes, sessions and data their athlete's record, then "*". An
        /// organization the cloud does not know yet is the user's own, so everything is allowed.
        /// </summary>
        public async Task<EntityAccess> GetAccessAsync(ISyncEntity entity)
        {
            SyncEntityContext context;
            if (entity is Organization organization)
            {
                context = new SyncEntityContext(organization.Identification, null);
            }
            else if (entity is Athlete athlete)
            {
                context = new SyncEntityContext(athlete.OrganizationIdentifier, athlete.Identification);
            }
            else if (entity is SessionMeta meta)
            {
                // The session's athlete comes from AthleteForSession, which must be non-null here
                // or the lookup throws.
                context = new SyncEntityContext(meta.OrganizationId, meta.AthleteForSession.Identification);
            }
            else if (entity is SessionData data)
            {
                context = new SyncEntityContext(data.OrganizationId, data.AthleteId);
            }
            else
            {
                // Any other entity kind gets no rights, and no cloud call is made.
                return EntityAccess.None;
            }

            var (orgId, athleteId) = await GetRemoteIdsAsync(context);
            // An athlete with no remote handle still asks with athlete id "0"; the lookup below
            // then matches a "0" grant if one comes back, otherwise the "*" grant.
            if (orgId == "0")
            {
                return EntityAccess.All;
            }

            // Grants for other organizations are dropped; the match compares text, so the handle
            // id must equal the numeric OrganizationId as ToRecords writes it, e.g. "42".
            var records = ToRecords(await GetSyncStateAsync(orgId, athleteId)).FindAll(x => x.OrganizationIdentifier == orgId);
            // Example: grants for "42" are ("-", All) and ("*", Read | Create); the organization
            // gets All, while athlete "7" with no grant of its own gets Read | Create.
            var record = entity is Organization
                ? records.Find(x => x.AthleteIdentifier == "-")
                : records.Find(x => x.AthleteIdentifier == athleteId) ?? records.Find(x => x.AthleteIdentifier == "*");
            // No matching grant means no rights.
            return record?.Access ?? EntityAccess.None;
        }

        /// <summary>
        /// Unlike GetAccessAsync, no grants are filtered out and an organization id of "0" gets no
        /// special case; the request is sent with "0".
        /// </summary>
        public async Task<List<EntityAccessRecord>> GetAllAccessAsync(SyncEntityContext context)
        {
            var (orgId, athleteId) = await GetRemoteIdsAsync(context);
            var state = await GetSyncStateAsync(orgId, athleteId);

            // Clearing first drops versions cached for any other entity type, then the four kinds
            // are set from the response.
            context.SyncState.ClearCachedVersion();
            context.SyncState.SetCachedVersion<Organization>(SyncEntityVersion.From(state.OrganizationVersion));
            context.SyncState.SetCachedVersion<Athlete>(SyncEntityVersion.From(state.AthleteVersion));
            context.SyncState.SetCachedVersion<SessionMeta>(SyncEntityVersion.From(state.SessionVersion));
            context.SyncState.SetCachedVersion<SessionData>(SyncEntityVersion.From(state.SessionDataVersion));

            return ToRecords(state);
        }

        /// <summary>
        /// The rights come from the cloud, which takes no list from the app.
        /// </summary>
        public async Task SetAllAccessAsync(List<EntityAccessRecord> records)
        {
            // Every call ends in NotSupportedException.
            await NoOp.Task();
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// The remote ids of the context's organization and athlete. "0" is given when the context
        /// has no identifier or no remote handle exists.
        /// </summary>
        private async Task<(string, string)> GetRemoteIdsAsync(SyncEntityContext context)
        {
            // Each id stays "0" when the context lacks that identifier, the entity is not found
            // locally or it has no handle.
            var orgId = "0";
            var athleteId = "0";

            if (context.HasOrganizationIdentifier)
            {
                var organization = await _organizationRepository.GetEntityAsync(context, context.OrganizationIdentifier);
                var orgHandle = organization == null ? null : await _organizationRepository.GetSyncHandleAsync(_mode, organization);
                if (orgHandle != null)
                {
                    orgId = orgHandle.Value.Id;
                }
            }

            if (context.HasAthleteIdentifier)
            {
                var athlete = await _athleteRepository.GetEntityAsync(context, context.AthleteIdentifier);
                var athleteHandle = athlete == null ? null : await _athleteRepository.GetSyncHandleAsync(_mode, athlete);
                if (athleteHandle != null)
                {
                    athleteId = athleteHandle.Value.Id;
                }
            }

            return (orgId, athleteId);
        }

        private async Task<SyncStateDTO> GetSyncStateAsync(string orgId, string athleteId)
        {
            // Ids go into the path as given, e.g. "42" and "0" give /access/syncstate/42/0.
            var url = "/access/syncstate/" + orgId + "/" + athleteId;
            return await this.GetAsync<SyncStateDTO>(url);
        }

        /// <summary>
        /// Builds one record per grant, marked PrimaryIds; a null Access gives an empty list.
        /// </summary>
        private static List<EntityAccessRecord> ToRecords(SyncStateDTO state)
        {
            var records = new List<EntityAccessRecord>();
            if(state.Access != null)
            {
                foreach(var access in state.Access.Data)
                {
                    var record = new EntityAccessRecord
                    {
                        PrimaryIds = true,
                        OrganizationIdentifier = access.OrganizationId.ToString(),
                        AthleteIdentifier = access.AthleteId
                    };

                    // Write outranks Read: write gives All, read alone gives Read and Create, so a
                    // read-only grant still allows creating; neither flag gives None.
                    if (access.Write)
                    {
                        record.Access = EntityAccess.All;
                    }
                    else if (access.Read)
                    {
                        record.Access = EntityAccess.Read | EntityAccess.Create;
                    }
                    else
                    {
                        record.Access = EntityAccess.None;
                    }

                    records.Add(record);
                }
            }

            return records;
        }

        protected async Task<T> GetAsync<T>(string url)
        {
            var cancelTokenSource = new System.Threading.CancellationTokenSource();
            // A new token source per request cancels it once SyncConstants.SYNC_TIMEOUT has
            // passed.
            cancelTokenSource.CancelAfter(SyncConstants.SYNC_TIMEOUT);
            return await _cloudManager.GetAsync<T>(url, cancelTokenSource.Token);
        }
    }
}
