/*
 * Serves whole sessions by pairing two sync entity providers over the same database: one for
 * session metadata rows and one for session data rows, both keyed by the same session id. Reads
 * build a SyncEntityContext from the athlete's organization and athlete ids and load both halves.
 * Writes save or delete each half separately and clear its modified flag. InitializeAsync must run
 * before use; it initializes the metadata provider and then the data provider.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    internal class DBSessionDataAccessProvider :
            BaseInitializable, ISessionDataAccessProvider
    {
        #region Fields

        private readonly DBSessionMetaProvider _metaProvider;
        private readonly DBSessionDataProvider _dataProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// The access provider, organization and athlete stores come from the app's registrations;
        /// access itself is checked by the managers, so this store keeps no reference to them.
        /// </summary>
        public DBSessionDataAccessProvider(DBProvider database, ISyncEntityNotifier notifier,
            IOrganizationDataAccessProvider organizations, IAthleteDataAccessProvider athletes, IEntityAccessProvider entityAccess)
        {
            // This instance creates both providers and owns them; MetaProvider and DataProvider
            // expose them to other code.
            _metaProvider = new DBSessionMetaProvider(database, notifier);
            _dataProvider = new DBSessionDataProvider(database, notifier);
        }



        public DBSessionMetaProvider MetaProvider
        {
            get { return _metaProvider; }
        }

        public DBSessionDataProvider DataProvider
        {
            get { return _dataProvider; }
        }

        protected override async Task OnInitializeAsync()
        {
            await _metaProvider.InitializeAsync();
            await _dataProvider.InitializeAsync();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Counts every metadata row with the athlete's id; DBSessionMetaProvider.GetSessionCount
        /// says what that includes.
        /// </summary>
        public async Task<int> GetSessionCount(Athlete user)
        {
            return await _metaProvider.GetSessionCount(user);
        }

        public async Task<IEnumerable<SessionRecord>> LoadAllAsync(Athlete athlete)
        {
            var context = new SyncEntityContext(athlete.OrganizationIdentifier, athlete.Identification);
            // The result is copied into a new list and holds only non-deleted rows that have a
            // start time.
            return new List<SessionRecord>(await _metaProvider.LoadAllRecordsAsync(context));
        }

        public async Task<Session> LoadAsync(SessionManager sessionManager, Athlete user, string sessionIdentification)
        {
            var context = new SyncEntityContext(user.OrganizationIdentifier, user.Identification);
            var sessionMeta = await _metaProvider.LoadAsync(context, sessionIdentification);
            var sessionData = await _dataProvider.LoadAsync(context, sessionIdentification);
            // Session wraps both halves and needs its own InitializeAsync before it is returned.
            var session = new Session(sessionManager, new SessionModel(sessionMeta, sessionData));
            await session.InitializeAsync();

            return session;
        }

        public async Task<bool> SaveAsync(Session session, bool metaOnly = false)
        {
            // Only modified halves are written. ClearModified runs after the save, so if a save
            // throws, the flag stays set and a later call writes that half again.
            if (session.Meta.IsModified)
            {
                await _metaProvider.SaveAsync(session.Meta);
                session.Meta.ClearModified();
            }

            // With metaOnly, the data half is skipped and stays modified. The result is always
            // true, and failures surface as exceptions.
            if (!metaOnly && session.Data.IsModified)
            {
                await _dataProvider.SaveAsync(session.Data);
                session.Data.ClearModified();
            }

            return true;
        }

        public async Task DeleteAsync(Session session)
        {
            // Metadata is deleted before data, and both flags are cleared afterwards whatever they
            // were.
            await _metaProvider.DeleteAsync(session.Meta);
            await _dataProvider.DeleteAsync(session.Data);

            session.Meta.ClearModified();
            session.Data.ClearModified();
        }

        /// <summary>
        /// Restores the athlete's most recently deleted session: meta and data lose their deleted
        /// flag and are saved again, so the restore also goes out with the next sync. Returns
        /// false when the athlete has no deleted session.
        /// </summary>
        public async Task<bool> UndoDeleteAsync(Athlete user)
        {
            var sessionIdentification = await _metaProvider.FindLastDeletedIdentificationAsync(user);
            if (string.IsNullOrEmpty(sessionIdentification))
            {
                return false;
            }

            var context = new SyncEntityContext(user.OrganizationIdentifier, user.Identification);
            var sessionMeta = await _metaProvider.LoadAsync(context, sessionIdentification);
            var sessionData = await _dataProvider.LoadAsync(context, sessionIdentification);

            // Each half has its deleted flag cleared before its own save, so the saved row carries
            // the restored state.
            sessionMeta.ClearDeleted();
            await _metaProvider.SaveAsync(sessionMeta);
            sessionData.ClearDeleted();
            await _dataProvider.SaveAsync(sessionData);

            return true;
        }

        #endregion
    }
}
