using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Data.DataAccess.Sync;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    /// <summary>
    /// Shared base for the cloud providers: it resolves sync handles, builds request URLs and sends
    /// requests with the sync timeout.
    /// </summary>
    internal abstract class BaseRemoteEntityProvider  : BaseInitializable
    {
        protected readonly ICloudManager _cloudManager;
        protected readonly ISyncEntityRepository<Organization> _organizationRepository;
        protected readonly ISyncEntityRepository<Athlete> _athleteRepository;
        protected readonly ISyncEntityRepository<Model.SessionData> _sessionDataRepository;
        protected readonly ISyncEntityRepository<Model.SessionMeta> _sessionRepository;
        protected readonly ISyncEntityNotifier _notifier;

        /// <summary>
        /// Always Primary, so GetHandleAsync never takes its Secondary branch.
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
        /// Set when the server reports a conflict; the next fetch then starts again from version
        /// zero.
        /// </summary>
        protected bool RequiresSyncReset { get; set; }

        /// <summary>
        /// The organization repository is not initialised here.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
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

        /// <summary>
        /// Uses a handle already on the entity first, then asks the repository for the entity's
        /// type. An unknown type throws NotSupportedException.
        /// </summary>
        protected async Task<SyncEntityHandle?> GetHandleAsync(ISyncEntity item)
        {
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
            throw new NotSupportedException();
        }

        protected void AssignEntityHandle(ISyncEntity entity, String remoteId, SyncEntityVersion version)
        {
            entity.SyncHandlePrimary = new SyncEntityHandle(remoteId, version);
        }

        protected void ClearEntityHandle(ISyncEntity entity)
        {
            entity.SyncHandlePrimary = null;
        }

        /// <summary>
        /// Example: organization handle "5", path "/athletes/sync/0" and athlete handle "9" give
        /// "organizations/5/athletes/sync/0?athleteId=9". A null or unresolved handle just leaves
        /// out its segment.
        /// </summary>
        protected async Task<String> BuildUrl(Organization organization, Athlete athlete, string path)
        {
            String url = "organizations";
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
            return url;
        }

        protected async Task<T> GetAsync<T>(string url)
        {
            // The token source is never disposed; it only limits the request to SYNC_TIMEOUT, and
            // a timeout shows up as a cancellation exception.
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(SyncConstants.SYNC_TIMEOUT);
            return await _cloudManager.GetAsync<T>(url, tokenSource.Token);
        }

        protected async Task<T> PostAsync<T>(string url, Object content)
        {
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(SyncConstants.SYNC_TIMEOUT);
            return await _cloudManager.PostAsync<T>(url, content, tokenSource.Token);
        }

        /// <summary>
        /// Throws when the context's organization cannot be found, so callers never go on with a
        /// null organization.
        /// </summary>
        protected async Task<Organization> GetOrganizationChecked(SyncEntityContext context)
        {
            var organization = await _organizationRepository.GetEntityAsync(context, context.OrganizationIdentifier);
            if (organization == null)
            {
                throw new InvalidOperationException();
            }
            return organization;
        }

        protected async Task<Athlete> GetAthleteChecked(SyncEntityContext context)
        {
            var athlete = await _athleteRepository.GetEntityAsync(context, context.AthleteIdentifier);
            if (athlete == null)
            {
                throw new InvalidOperationException();
            }
            return athlete;
        }
    }
}
