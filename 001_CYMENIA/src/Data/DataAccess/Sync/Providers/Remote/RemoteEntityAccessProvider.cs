using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;
using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    public class RemoteEntityAccessProvider : BaseInitializable, IEntityAccessProvider
    {
        protected readonly ICloudManager _cloudManager;
        protected readonly ISyncEntityRepository<Organization> _organizationRepository;
        protected readonly ISyncEntityRepository<Athlete> _athleteRepository;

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
        /// Fetches server versions and access rights in one call. It also refreshes the cached
        /// versions in the context's SyncState.
        /// </summary>
        public async Task<List<EntityAccessRecord>> GetAllAccessAsync(SyncEntityContext context)
        {
            // "0" is sent when the context has no identifier or no remote handle exists.
            var orgId = "0";
            var athleteId = "0";

            if (context.HasOrganizationIdentifier)
            {
                var orgHandle = await _organizationRepository.GetSyncHandleAsync(_mode, context.OrganizationIdentifier);
                if (orgHandle != null)
                {
                    orgId = orgHandle.Value.Id;
                }
            }

            if (context.HasAthleteIdentifier)
            {
                var athleteHandle = await _athleteRepository.GetSyncHandleAsync(_mode, context.AthleteIdentifier);
                if (athleteHandle != null)
                {
                    athleteId = athleteHandle.Value.Id;
                }
            }

            var url = "/access/syncstate/" + orgId + "/" + athleteId;
            var state = await this.GetAsync<SyncStateDTO>(url);

            // Cleared first so that no version from an earlier context survives.
            context.SyncState.ClearCachedVersion();
            context.SyncState.SetCachedVersion<Organization>(SyncEntityVersion.From(state.OrganizationVersion));
            context.SyncState.SetCachedVersion<Athlete>(SyncEntityVersion.From(state.AthleteVersion));
            context.SyncState.SetCachedVersion<SessionMeta>(SyncEntityVersion.From(state.SessionVersion));
            context.SyncState.SetCachedVersion<SessionData>(SyncEntityVersion.From(state.SessionDataVersion));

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

                    // Write grants everything. Read alone still allows creating. Neither grants
                    // nothing.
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
        #endregion

        protected async Task<T> GetAsync<T>(string url)
        {
            var cancelTokenSource = new System.Threading.CancellationTokenSource();
            // Uses the access timeout rather than the general get and post timeouts.
            cancelTokenSource.CancelAfter(Constants.SyncConstants.SYNC_ACCESS_TIMEOUT);
            return await _cloudManager.GetAsync<T>(url, cancelTokenSource.Token);
        }
    }
}
