/*
 * Stores organizations in the OrganizationDTO table, with a CacheOrganizationDTO cache table,
 * through the generic sync entity provider in Secondary mode. Organizations are not scoped to an
 * athlete or organization, so every entry point, including the sync overrides, passes
 * SyncEntityContext.Empty to the base class. The base class does the querying, and the two
 * Transform overrides convert between rows and models through DataTransformer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Local.SQLite.Transform;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    internal class DBOrganizationDataAccessProvider :
            DBSyncEntityProvider<
                Organization,
                OrganizationDTO,
                CacheOrganizationDTO>,
            IOrganizationDataAccessProvider
    {
        #region Constructors

        /// <summary>
        /// The access provider comes from the app's registrations; access itself is checked by the
        /// managers, so this store keeps no reference to it.
        /// </summary>
        public DBOrganizationDataAccessProvider(
            DBProvider database, ISyncEntityNotifier notifier, IEntityAccessProvider entityAccess)
            : base("DBOrganizationDataAccessProvider", "OrganizationDTO", SyncEntityProviderMode.Secondary, database, notifier)
        {
        }

        #endregion

        #region IOrganizationDataAccessProvider

        /// <summary>
        /// includeDeleted defaults to true, so deleted organizations are returned unless the caller
        /// asks otherwise.
        /// </summary>
        public async Task<List<Organization>> LoadAllAsync(bool includeDeleted = true)
        {
            return await LoadAllAsync(SyncEntityContext.Empty, includeDeleted);
        }

        public async Task<Organization> LoadAsync(string entityIdentifier)
        {
            return await LoadAsync(SyncEntityContext.Empty, entityIdentifier);
        }

        /// <summary>
        /// The context argument is ignored and replaced with Empty, so sync sees one
        /// organization-wide version whatever context it sends.
        /// </summary>
        public override async Task<SyncEntityVersion> GetLatestVersionAsync(SyncEntityContext context, SyncEntityProviderMode mode)
        {
            return await base.GetLatestVersionAsync(SyncEntityContext.Empty, mode);
        }

        public override async Task<SyncEntityDelta<Organization>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            return await base.GetModifiedEntitiesAsync(SyncEntityContext.Empty);
        }

        #endregion

        #region DBSyncEntityProvider

        /// <summary>
        /// The base class uses this when an id has no stored row: it builds a blank organization
        /// with version ZERO and empty strings.
        /// </summary>
        protected override Organization CreateNew(SyncEntityContext context, string entityId)
        {
            return new Organization(false, entityId, SyncEntityVersion.ZERO, string.Empty, string.Empty);
        }

        protected override Organization Transform(OrganizationDTO value)
        {
            return DataTransformer.Transform(value);
        }

        protected override OrganizationDTO Transform(Organization value)
        {
            return DataTransformer.Transform(value);
        }

        #endregion
    }
}
