/*
 * Owns the single SQLite connection that the data access providers share and decides which
 * database file it points at. InitializeAsync, or a later ResetConnectionAsync, closes any open
 * connection, opens the file for the current deployment environment and cloud user, and creates or
 * updates the schema; Connection is null until then. The files live in a DB folder under the
 * application data folder, and PerformBackupAsync copies every file there. CleanDatabase purges
 * old session deletions that have already been synced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Util;
using Xamarin.Forms;

using global::SQLite;
using SQLiteAsyncConnection = global::SQLite.SQLiteAsyncConnection;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    public class DBProvider : BaseInitializable, IBackupProvider
    {
        #region Fields

        /// <summary>
        /// Null until the first reset, and replaced by each later one.
        /// </summary>
        private SQLiteAsyncConnection _connection;
        private readonly ICloudManager _cloudManager;

        #endregion

        /// <summary>
        /// The cloud manager's current user picks the database file; a DisabledCloudManager opens
        /// the shared offline ("default") database.
        /// </summary>
        public DBProvider(ICloudManager cloudManager)
        {
            _cloudManager = cloudManager;
        }

        #region Protected Methods

        protected override async Task OnInitializeAsync()
        {
            await ResetConnectionAsync();
        }

        #endregion

        #region Public Properties

        public SQLiteAsyncConnection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// True while the open database belongs to a cloud user, whose entities follow the access
        /// rights the cloud sends; the offline database has none.
        /// </summary>
        public bool UseAccessRestrictions { get; private set; }

        #endregion

        #region Public Methods

        public async Task ResetConnectionAsync()
        {
            // Uses the cloud manager's user at the time of the call, so calling this after sign-in
            // or sign-out switches to that user's file.
            var cloudManager = _cloudManager;
            var environment = DeploymentEnvironmentProvider.Current;

            await ResetConnectionAsync(environment, cloudManager.CurrentUser);
        }

        public async Task ResetConnectionAsync(
            DeploymentEnvironment env, UserAccountModel user)
        {
            string folderPath = await GetDatabaseFolderPathAsync();
            var fileName = GetDatabaseFileName(env, user);
            String fullDatabasePath = Path.Combine(folderPath, fileName);

            // Existence is checked before any connection or table exists, because creating the
            // tables below would create the file and make every database look existing.
            var existingDatabase = File.Exists(fullDatabasePath);

            // The old connection is closed before the new one is assigned, so this instance never
            // holds two open files at once.
            if (_connection != null)
            {
                await _connection.CloseAsync();
                _connection = null;
            }

            _connection = new SQLiteAsyncConnection(fullDatabasePath, false);
            UseAccessRestrictions = user != null;

            await SetupDatabaseSchema(existingDatabase);
        }

        public async Task<string> GetDatabaseFolderPathAsync()
        {
            var fileSystem = DefaultServiceLocator.Get<IFileSystemService>();
            var root = fileSystem.ApplicationDataFolder;

            var databaseFolderPath = Path.Combine(root, "DB");
            if (!Directory.Exists(databaseFolderPath))
            {
                Directory.CreateDirectory(databaseFolderPath);
            }

            await Task.FromResult(true);
            return databaseFolderPath;
        }

        public string GetDatabaseFileName(
            DeploymentEnvironment? env = null,
            UserAccountModel user = null)
        {
            var envpart = "";
            // Example: Production with no user gives "prod-default-VO2Data.db". Any environment
            // other than Development or Production falls back to "dev".
            switch (env ?? DeploymentEnvironmentProvider.Current)
            {
                case DeploymentEnvironment.Development:
                    envpart = "dev";
                    break;
                case DeploymentEnvironment.Production:
                    envpart = "prod";
                    break;
                default:
                    envpart = "dev";
                    break;
            }

            var userpart = "default";
            if (user != null)
            {
                // Each signed-in user account gets its own file, keyed by UserAccountId.
                userpart = user.UserAccountId;
            }

            return $"{envpart}-{userpart}-VO2Data.db";
        }

        private async Task SetupDatabaseSchema(bool isExistingDatabase)
        {
            // The history table must exist before GetSchemaVersion queries it. A new file, or an
            // existing one with no history rows, leaves the version at -1.
            await _connection.CreateTableAsync<SchemeHistoryDTO>();

            long currentSchemaVersion = -1;
            if (isExistingDatabase)
            {
                var history = await GetSchemaVersion();
                if (history != null)
                {
                    currentSchemaVersion = history.Version;
                }
            }

            await MigrateDatabaseSchema(currentSchemaVersion);

            // In sqlite-net, CreateTableAsync creates a missing table and adds missing columns to
            // an existing one, so these calls run on every open and bring older files up to date.
            await _connection.CreateTableAsync<OrganizationDTO>();
            await _connection.CreateTableAsync<CacheOrganizationDTO>();

            await _connection.CreateTableAsync<AthleteDTO>();
            await _connection.CreateTableAsync<CacheAthleteDTO>();

            await _connection.CreateTableAsync<SessionMetaDTO>();
            await _connection.CreateTableAsync<CacheSessionMetaDTO>();

            await _connection.CreateTableAsync<SessionDataDTO>();
            await _connection.CreateTableAsync<CacheSessionDataDTO>();

            await _connection.CreateTableAsync<AthleteMigrationDTO>();

            await _connection.CreateTableAsync<SessionMigrationDTO>();

            await _connection.CreateTableAsync<AccessDTO>();
        }

        /// <summary>
        /// Removes deleted sessions whose deletion has been synced (VTS 1) and whose start lies more
        /// than maxAge ago: meta and data rows and their cached copies.
        /// </summary>
        public async Task CleanDatabase(TimeSpan maxAge)
        {
            // The cutoff is computed once as now minus maxAge. With a 30-day maxAge, only deleted
            // sessions that started more than 30 days ago are selected.
            var ids = await _connection.QueryScalarsAsync<string>(
                "select Id from SessionMetaDTO where Deleted = 1 and VTS = 1 and StartTime < ?",
                DateTimeOffset.Now - maxAge);

            foreach (var id in ids)
            {
                await _connection.ExecuteAsync("delete from SessionMetaDTO where Id = ?", id);
                await _connection.ExecuteAsync("delete from CacheSessionMetaDTO where Id = ?", id);
                // The data row is removed only if it is also a synced deletion, and its cache copy
                // only when that delete removed a row. The meta cache row is removed in every
                // case.
                if (await _connection.ExecuteAsync("delete from SessionDataDTO where Id = ? and Deleted = 1 and VTS = 1", id) > 0)
                    await _connection.ExecuteAsync("delete from CacheSessionDataDTO where Id = ?", id);
            }
        }

        private async Task<SchemeHistoryDTO> GetSchemaVersion()
        {
            var query = "select * from SchemeHistoryDTO";
            var history = await _connection.QueryAsync<SchemeHistoryDTO>(query);
            if (history.Any())
            {
                // If several rows share the highest version, the first of them is returned.
                var maxVersion = history.Max(x => x.Version);
                return history.FirstOrDefault(x => x.Version == maxVersion);
            }

            return null;
        }

        private async Task MigrateDatabaseSchema(long currentVersion)
        {
            var migration = "";
            // Version 1 is the only version written, and a database that already has history gets
            // no new row.
            var newVersion = (long)1;

            if (currentVersion == -1)
            {
                // No schema history exists yet, so record the initial version

                var newHistory = new SchemeHistoryDTO
                {
                    TimeStamp = DateTimeOffset.Now,
                    Version = newVersion,
                    Details = migration
                };

                await _connection.InsertAsync(newHistory);
            }
        }

        public async Task PerformBackupAsync(IBackupManager backup)
        {
            // The connection is closed before any file is copied.
            await Connection.CloseAsync();

            var folderPath = await GetDatabaseFolderPathAsync();

            if (Directory.Exists(folderPath))
            {
                var filePaths = Directory.GetFiles(folderPath);
                // Every file in the folder is copied, not just the current user's database, each
                // as a backup item named after the file.
                foreach (var filePath in filePaths)
                {
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            var name = Path.GetFileName(filePath);

                            using (var stream = await backup.BeginItemAsync(name))
                            using (FileStream file = File.Open(filePath, FileMode.Open, FileAccess.Read))
                            {
                                file.CopyTo(stream);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("error during db data backup: " +
                                ex.Message);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
