/*
 * Copies athletes and their sessions from the file-based JSON stores into the registered athlete
 * and session providers, until one run has succeeded. The public Perform gathers the services and
 * refuses to run while a cloud login exists or is under way. It then resets the current
 * organization to the default offline one and hands everything to the private Perform, which walks
 * each athlete and calls PerformSessionMigration for that athlete's sessions. Every copied pair of
 * identifiers is recorded through the migration data provider. JsonMigrationComplete is set and
 * the configuration saved only when no athlete or session failed, so a partial run is attempted
 * again next time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CYMENIA.Data.DataAccess.Local.JSON;
using CYMENIA.Util;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Cloud;

namespace CYMENIA.Data.DataAccess.Local
{
    public class JsonDataMigration : DataMigration
    {
        public JsonDataMigration()
            : base("Upgrade Data")
        {
        }

        /// <summary>
        /// Reads the persisted flag on every access, so it turns false as soon as a successful
        /// Perform has set JsonMigrationComplete.
        /// </summary>
        public bool IsMigrationRequired { get => !ConfigurationManager.Current.JsonMigrationComplete; }

        public override Task<bool> IsRequiredAsync() => Task.FromResult(IsMigrationRequired);

        public override Task<bool> Perform(IDataMigrationProgress progress) => Perform();

        protected override Task OnInitializeAsync() => NoOp.Task();

        public async Task<bool> Perform()
        {
            var config = ConfigurationManager.Current;
            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();

            // Migration only runs for a signed-out user; returning false here leaves the
            // completion flag unset, so the migration stays required.
            if (cloudManager.IsLoggedIn || cloudManager.IsLoginBusy)
            {
                return false;
            }

            var migrationData = DefaultServiceLocator.Get<IMigrationDataAccessProvider>();
            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();
            var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            var targetUserData = DefaultServiceLocator.Get<IAthleteDataAccessProvider>();
            var targetSessionData = DefaultServiceLocator.Get<ISessionDataAccessProvider>();

            // Returning false here also leaves JsonMigrationComplete unset, so the migration is
            // offered again.
            if (orgManager == null || targetUserData == null || targetSessionData == null)
            {
                Log.Warning("data providers not available!");
                return false;
            }

            // Clears the selection first and then sets up the default offline organization; the
            // Current read afterwards supplies the organization identification that every migrated
            // athlete is loaded and saved under.
            orgManager.UpdateCurrent(null);
            await orgManager.SetupDefaultOfflineOrganizationAsync();

            var currentOrg = orgManager.Current;

            if (currentOrg == null)
            {
                Log.Warning("current org is null!");
                return false;
            }

            // Sources are newly created file-backed providers; sessions are read with
            // SessionSaveType.Normal.
            var sourceUserData = new FileUserDataAccessProvider();
            var sourceSessionData = new FileSessionDataAccessProvider(SessionSaveType.Normal);

            var migratedAthlete = new List<Athlete>();

            // The prefix "migrated-" is joined with another "-" below, so a source athlete with
            // identification "42" is written as "migrated--42".
            var success = await Perform(sessionManager, migrationData, currentOrg.Identification, "migrated-", sourceUserData, targetUserData, sourceSessionData, targetSessionData, migratedAthlete);

            if (success)
            {
                // The first migrated athlete becomes the current one; with nothing migrated, the
                // current athlete is left as it was.
                if (migratedAthlete.Any())
                {
                    athleteManager.UpdateCurrent(migratedAthlete.FirstOrDefault());
                }
                config.JsonMigrationComplete = true;
                await ConfigurationManager.SaveAsync();
            }

            return success;
        }

        private async Task<bool> Perform(
            SessionManager sessionManager,
            IMigrationDataAccessProvider migrationDataProvider,
            string organizationIdentification,
            string targetIdentifierPrefix,
            IAthleteDataAccessProvider source,
            IAthleteDataAccessProvider target,
            ISessionDataAccessProvider sourceSessionProvider,
            ISessionDataAccessProvider targetSessionProvider,
            List<Athlete> migratedAthletes)
        {
            var success = true;
            // Passes true as the second argument, which the SQLite store names includeDeleted.
            var athleteList = await source.LoadAllAsync(organizationIdentification, true);

            foreach (var sourceAthlete in athleteList)
            {
                try
                {
                    var athleteIdentifier = targetIdentifierPrefix + "-" + sourceAthlete.Identification;

                    // The target is loaded by the prefixed identifier and then overwritten with
                    // the source values, so a repeated run writes to the same target identifier.
                    var targetAthlete = await target.LoadAsync(organizationIdentification, athleteIdentifier);

                    targetAthlete.CopyValuesFrom(sourceAthlete);
                    await target.SaveAsync(targetAthlete);

                    migratedAthletes.Add(targetAthlete);

                    // The mapping from old to new identifier is saved only after the athlete
                    // itself has been saved.
                    await migrationDataProvider.SaveAthleteMigrationAsync(sourceAthlete.Identification, targetAthlete.Identification);

                    // A session failure marks the whole run as unsuccessful but does not stop the
                    // remaining athletes.
                    if (!await PerformSessionMigration(sessionManager, migrationDataProvider, organizationIdentification, targetIdentifierPrefix, sourceAthlete, sourceSessionProvider, targetAthlete, targetSessionProvider))
                    {
                        success = false;
                    }
                }
                catch (System.Exception e)
                {
                    // An exception for one athlete is logged and the loop moves on; the athlete
                    // may already have been saved and added to migratedAthletes before the
                    // failure.
                    success = false;
                    Log.Error($"json migration failed for athlete: {sourceAthlete.Identification}", e);
                }
            }

            return success;
        }

        private async Task<bool> PerformSessionMigration(
            SessionManager sessionManager,
            IMigrationDataAccessProvider migrationDataProvider,
            string organizationIdentification,
            string targetIdentifierPrefix,
            Athlete sourceAthlete,
            ISessionDataAccessProvider source,
            Athlete targetAthlete,
            ISessionDataAccessProvider target)
        {
            var success = true;
            // The session list comes from the source for the source athlete; each entry is then
            // loaded in full by its identification.
            var list = await source.LoadAllAsync(sourceAthlete);

            foreach (var item in list)
            {
                try
                {
                    // Uses the same prefix scheme as athletes: a session with identification "7"
                    // becomes "migrated--7".
                    var targetEntityIdentifier = targetIdentifierPrefix + "-" + item.Identification;

                    var sourceSession = await source.LoadAsync(sessionManager, sourceAthlete, item.Identification);
                    var targetSession = await target.LoadAsync(sessionManager, targetAthlete, targetEntityIdentifier);

                    // Only Meta and Data are copied; the target session keeps the identification
                    // and athlete it was loaded with.
                    targetSession.Model.Meta.CopyValuesFrom(sourceSession.Model.Meta);
                    targetSession.Model.Data.CopyValuesFrom(sourceSession.Model.Data);

                    await target.SaveAsync(targetSession, false);

                    await migrationDataProvider.SaveSessionMigrationAsync(sourceSession.Identification, targetSession.Identification);
                }
                catch (System.Exception e)
                {
                    // A failing session is logged and skipped; later sessions of the same athlete
                    // are still attempted.
                    success = false;
                    Log.Error($"json migration failed for session: {item.Identification}", e);
                }
            }

            return success;
        }
    }
}
