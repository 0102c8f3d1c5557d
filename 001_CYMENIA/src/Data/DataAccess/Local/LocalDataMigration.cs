using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Internal;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local
{
    #region LocalDataMigration

    /// <summary>
    /// One-time copy of the first local organization's athletes and sessions into the
    /// service-located target providers; once it succeeds, LocalMigrationComplete stops it from
    /// running again.
    /// </summary>
    public class LocalDataMigration : DataMigration
    {
        #region Construction

        public LocalDataMigration()
            : base("Copy to Stridewell Cloud")
        {
        }

        #endregion

        #region Overrides

        protected override async Task OnInitializeAsync()
        {
            _targetAthleteData = DefaultServiceLocator.Get<IAthleteDataAccessProvider>();
            _targetSessionData = DefaultServiceLocator.Get<ISessionDataAccessProvider>();

            // The source providers are built with a notifier that discards every update and an
            // access provider that allows everything, so no local record is filtered out by access
            // rules.
            _notifier = new SilentSyncEntityNotifier();
            _entityAccess = new AllEntityAccessProvider();

            // The source DB gets a DisabledCloudManager rather than the service-located cloud
            // manager, so it is kept apart from the target providers.
            _sourceDB = new DBProvider(new DisabledCloudManager());
            _sourceOrgData = new DBOrganizationDataAccessProvider(_sourceDB, _notifier, _entityAccess);
            _sourceAthleteData = new DBAthleteDataAccessProvider(_sourceDB, _notifier, _sourceOrgData, _entityAccess);
            _sourceSessionData = new DBSessionDataAccessProvider(_sourceDB, _notifier, _sourceOrgData, _sourceAthleteData, _entityAccess);

            // Initialization follows the constructor dependencies: DB, then organizations, then
            // athletes (which use organizations), then sessions (which use both).
            await _sourceDB.InitializeAsync();
            await _sourceOrgData.InitializeAsync();
            await _sourceAthleteData.InitializeAsync();
            await _sourceSessionData.InitializeAsync();

            // Only the first local organization is considered; with none, both totals stay 0 and
            // IsRequiredAsync returns false.
            Organization sourceOrg = (await _sourceOrgData.LoadAllAsync(false)).FirstOrDefault();

            if (sourceOrg != null)
            {
                var sourceAthletes = await _sourceAthleteData.LoadAllAsync(
                    sourceOrg.Identification, false);

                int athleteCount = 0;
                int sessionCount = 0;

                // Athletes without sessions are not counted: three athletes with 0, 2 and 5
                // sessions give AthleteTotal 2 and SessionTotal 7.
                foreach (Athlete sourceAthlete in sourceAthletes)
                {
                    int count = (await _sourceSessionData.LoadAllAsync(sourceAthlete)).Count();

                    if (count > 0)
                    {
                        athleteCount++;
                        sessionCount += count;
                    }
                }

                AthleteTotal = athleteCount;
                SessionTotal = sessionCount;
            }
        }

        protected override void OnDispose(bool disposing)
        {
            // Only the source objects created in OnInitializeAsync are disposed, in reverse order
            // of creation; the target providers come from DefaultServiceLocator.
            base.OnDispose(disposing);

            DisposeUtil.SafeDispose(_sourceSessionData);
            DisposeUtil.SafeDispose(_sourceAthleteData);
            DisposeUtil.SafeDispose(_sourceOrgData);
            DisposeUtil.SafeDispose(_sourceDB);
        }

        #endregion

        #region Properties

        public int AthleteTotal { get; private set; }

        public int SessionTotal { get; private set; } 

        #endregion

        #region Requirement

        public override async Task<bool> IsRequiredAsync()
        {
            CheckNotDisposed();

            // Checked before initializing, so a finished migration never opens the local DB.
            if (ConfigurationManager.Current.LocalMigrationComplete)
            {
                return false;
            }

            if (!Initialized)
            {
                await InitializeAsync();
            }

            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();

            if (!cloudManager.IsLoggedIn)
            {
                return false;
            }

            // Given how the totals are counted, both are zero or both are positive.
            return (AthleteTotal > 0 || SessionTotal > 0);
        }

        #endregion

        #region Perform

        public override async Task<bool> Perform(IDataMigrationProgress progress)
        {
            CheckNotDisposed();

            if (!Initialized)
            {
                await InitializeAsync();
            }

            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();

            if (!cloudManager.IsLoggedIn)
                return false;

            if (!orgManager.HasCurrent)
                return false;

            Organization targetOrg = orgManager.Current;
            // This reads the local source organizations, taking the first one just as
            // OnInitializeAsync does.
            IList<Organization> targetOrgs = await _sourceOrgData.LoadAllAsync(false);
            Organization sourceOrg = targetOrgs.FirstOrDefault();

            if (targetOrg == null || sourceOrg == null)
                return false;

            string progressText = "'" + targetOrg.Name + "'\nSynchronizing...";

            progress.OnProgress(progressText, -1, -1);

            // Sync before copying, so the IsSimular checks in the athlete and session overrides
            // compare against the synced target data.
            await SyncAllAthleteData(progress);

            List<Athlete> athletesToMigrate = new List<Athlete>();

            // Target identifiers get the prefix "offline-" plus the target organization id, e.g.
            // "offline-42".
            bool success = await Perform("local",
                                         // There is no tracking of which records in LOCAL DB have been migrated in LOCAL DB
                                         new NoOpMigrationDataAccessProvider(),
                                         sourceOrg.Identification,
                                         targetOrg.Identification,
                                         "offline-" + targetOrg.Identification,
                                         _sourceAthleteData,
                                         _targetAthleteData,
                                         _sourceSessionData,
                                         _targetSessionData,
                                         athletesToMigrate,
                                         progress);

            progress.OnProgress(progressText, -1, -1);

            // Sync again so records written during the copy are synchronized.
            await SyncAllAthleteData(progress);

            // The flag is set only on success, so a failed run is offered again by
            // IsRequiredAsync.
            if (success)
                await SetOneTimeFlagAsync(true);

            return success;
        }

        public async Task SetOneTimeFlagAsync(bool flag)
        {
            Configuration current = ConfigurationManager.Current;

            current.LocalMigrationComplete = flag;

            await ConfigurationManager.SaveAsync();
        }

        private async Task SyncAllAthleteData(IDataMigrationProgress progress)
        {
            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
            var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();

            await orgManager.PerformSyncAsync(null, true, true);

            var athletes = await athleteManager.GetAllAsync(orgManager.Current);

            int count = 0;
            int total = athletes.Count();

            foreach (Athlete athlete in athletes)
            {
                progress.OnProgress(string.Format("Sync Athlete {0} of {1}", ++count, total), -1, -1);

                // One second per athlete, so 30 athletes take at least 30 seconds.
                await Task.Delay(TimeSpan.FromSeconds(1));

                // PerformSyncAsync takes no athlete, so each athlete is made current before its
                // sync.
                await athleteManager.UpdateCurrent(athlete);
                await athleteManager.PerformSyncAsync(null, true, true);
            }
        }

        #endregion

        #region Migrate Athlete

        protected override async Task<Athlete> PerformAthleteMigration(string migrationName,
                                                                       IMigrationDataAccessProvider migrationDataProvider,
                                                                       string targetOrganizationIdentification,
                                                                       string targetIdentifierPrefix,
                                                                       Athlete sourceAthlete,
                                                                       IAthleteDataAccessProvider source,
                                                                       IAthleteDataAccessProvider target,
                                                                       ISessionDataAccessProvider sourceSessionProvider)
        {
            // A named athlete that matches an existing target athlete is reused instead of copied.
            if (!sourceAthlete.NameIsEmpty)
            {
                var athletes = (await target.LoadAllAsync(targetOrganizationIdentification, false));
                var athlete = athletes.FirstOrDefault(x => x.IsSimular(sourceAthlete));

                if (athlete != null)
                    return athlete;
            }
            else
            {
                // Unnamed athletes are never matched; they are copied only if they have at least
                // one session, otherwise null is returned.
                int sessionCount = (await sourceSessionProvider.LoadAllAsync(sourceAthlete)).Count();

                if (sessionCount < 1)
                    return null;
            }

            return await base.PerformAthleteMigration(migrationName, 
                                                      migrationDataProvider, 
                                                      targetOrganizationIdentification, 
                                                      targetIdentifierPrefix, 
                                                      sourceAthlete, 
                                                      source, 
                                                      target, 
                                                      sourceSessionProvider);
        }

        #endregion

        #region Migrate Session

        protected override async Task<bool> PerformSessionMigration(string migrationName,
                                                                    IMigrationDataAccessProvider migrationDataProvider,
                                                                    string targetIdentifierPrefix,
                                                                    SessionRecord sourceSessionRecord,
                                                                    Athlete sourceAthlete,
                                                                    ISessionDataAccessProvider source, 
                                                                    Athlete targetAthlete,
                                                                    ISessionDataAccessProvider target)
        {
            IEnumerable<SessionRecord> existingSessions = await target.LoadAllAsync(targetAthlete);
            var existingSession = existingSessions.FirstOrDefault(x => x.IsSimular(sourceSessionRecord));

            // An existing matching session counts as success, so it is not copied twice.
            if (existingSession != null)
                return true;

            // Sessions that are not Complete are skipped but reported as success, so they don't
            // fail the migration.
            if (sourceSessionRecord.State != SessionState.Complete)
                return true;

            return await base.PerformSessionMigration(migrationName, 
                                                      migrationDataProvider, 
                                                      targetIdentifierPrefix, 
                                                      sourceSessionRecord, 
                                                      sourceAthlete, 
                                                      source, 
                                                      targetAthlete, 
                                                      target);
        }

        #endregion

        #region Data

        private ISyncEntityNotifier _notifier;
        private IEntityAccessProvider _entityAccess;

        private DBProvider _sourceDB;
        private DBOrganizationDataAccessProvider _sourceOrgData;
        private DBAthleteDataAccessProvider _sourceAthleteData;
        private DBSessionDataAccessProvider _sourceSessionData;

        private IAthleteDataAccessProvider _targetAthleteData;
        private ISessionDataAccessProvider _targetSessionData;

        #endregion

        #region NoOpMigrationDataAccessProvider

        /// <summary>
        /// Never reports anything as migrated and records nothing, so every run re-examines every
        /// record; the IsSimular checks are what prevent duplicates.
        /// </summary>
        private class NoOpMigrationDataAccessProvider : IMigrationDataAccessProvider
        {
            public async Task<bool> IsAthleteMigrationCompleteAsync(string sourceIdentifier, string targetIdentifier)
            {
                return await Task.FromResult(false);
            }

            public async Task<bool> IsSessionMigrationCompleteAsync(string sourceIdentifier, string targetIdentifier)
            {
                return await Task.FromResult(false);
            }

            public async Task SaveAthleteMigrationAsync(string sourceIdentifier, string targetIdentifier)
            {
                await NoOp.Task();
            }

            public async Task SaveSessionMigrationAsync(string sourceIdentifier, string targetIdentifier)
            {
                await NoOp.Task();
            }
        }

        #endregion

        #region SilentSyncEntityNotifier

        /// <summary>
        /// Discards update notifications raised by the source providers.
        /// </summary>
        private class SilentSyncEntityNotifier : ISyncEntityNotifier
        {
            public async Task NotifyEntityUpdateAsync(ISyncEntity entity, SyncResult result)
            {
                await NoOp.Task();
            }
        }

        #endregion

        #region AllEntityAccessProvider

        /// <summary>
        /// Grants every operation on every entity and keeps no access records.
        /// </summary>
        private class AllEntityAccessProvider : IEntityAccessProvider
        {
            public async Task<bool> CanCreateAsync(ISyncEntity entity)
            {
                return await Task.FromResult(true);
            }

            public async Task<bool> CanDeleteAsync(ISyncEntity entity)
            {
                return await Task.FromResult(true);
            }

            public async Task<bool> CanReadAsync(ISyncEntity entity)
            {
                return await Task.FromResult(true);
            }

            public async Task<bool> CanUpdateAsync(ISyncEntity entity)
            {
                return await Task.FromResult(true);
            }

            public async Task<EntityAccess> GetAccessAsync(ISyncEntity entity)
            {
                return await Task.FromResult(EntityAccess.All);
            }

            public async Task<List<EntityAccessRecord>> GetAllAccessAsync(SyncEntityContext context)
            {
                return await Task.FromResult(new List<EntityAccessRecord>());
            }

            public async Task SetAllAccessAsync(List<EntityAccessRecord> records)
            {
                await NoOp.Task();
            }
        }

        #endregion
    }

    #endregion
}
