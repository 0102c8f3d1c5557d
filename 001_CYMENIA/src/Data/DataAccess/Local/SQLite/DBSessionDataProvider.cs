/*
 * Stores session data rows in the SessionDataDTO table, with a CacheSessionDataDTO cache table,
 * through the generic sync entity provider in Secondary mode. DataTransformer converts between
 * rows and SessionData models.
 */
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Local.SQLite.Transform;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    internal class DBSessionDataProvider :
            DBSyncEntityProvider<
                SessionData,
                SessionDataDTO,
                CacheSessionDataDTO>
    {
        #region Constructors

        public DBSessionDataProvider(DBProvider database, ISyncEntityNotifier notifier)
            : base("DBSessionDataProvider", "SessionDataDTO", SyncEntityProviderMode.Secondary, database, notifier)
        {
        }

        #endregion

        #region DBSyncEntityProvider

        /// <summary>
        /// Used when an id has no stored row: it returns an empty SessionData bound to the
        /// organization and athlete taken from the context.
        /// </summary>
        protected override SessionData CreateNew(SyncEntityContext context, string entityId)
        {
            return new SessionData(context.OrganizationIdentifier, context.AthleteIdentifier, entityId);
        }

        protected override SessionData Transform(SessionDataDTO value)
        {
            return DataTransformer.Transform(value);
        }

        protected override SessionDataDTO Transform(SessionData value)
        {
            return DataTransformer.Transform(value);
        }

        #endregion
    }
}
