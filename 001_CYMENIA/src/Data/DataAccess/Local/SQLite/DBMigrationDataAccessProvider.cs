using System;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    /// <summary>
    /// Records identity migrations for athletes and sessions in the shared local database.
    /// </summary>
    internal class DBMigrationDataAccessProvider : BaseInitializable, IMigrationDataAccessProvider
    {
        #region Fields

        private readonly DBProvider _database;

        #endregion

        #region Constructors

        public DBMigrationDataAccessProvider(DBProvider database)
        {
            _database = database;
        }

        #endregion

        #region IMigrationDataAccessProvider

        public async Task<bool> IsAthleteMigrationCompleteAsync(string sourceIdentifier, string targetIdentifier)
        {
            var dto = await _database.Connection.FindAsync<AthleteMigrationDTO>(sourceIdentifier);
            return dto != null && dto.TargetIdentification == targetIdentifier;
        }

        public async Task<bool> IsSessionMigrationCompleteAsync(string sourceIdentifier, string targetIdentifier)
        {
            var dto = await _database.Connection.FindAsync<SessionMigrationDTO>(sourceIdentifier);
            return dto != null && dto.TargetIdentification == targetIdentifier;
        }

        /// <summary>
        /// Saves a tracking record for an athlete that has been migrated
        /// from one athlete identity to another identity.
        /// </summary>
        /// <param name="sourceIdentifier">
        /// The athlete identity that has been migrated from.
        /// </param>
        /// <param name="targetIdentifier">
        /// The athlete identity that has been migrated to.
        /// </param>
        /// <returns>
        /// A task representing the completion of the save operation.
        /// </returns>
        public async Task SaveAthleteMigrationAsync(string sourceIdentifier, string targetIdentifier)
        {
            // InsertOrReplace means saving a record whose key is already present overwrites it
            // instead of failing.
            var dto = new AthleteMigrationDTO();
            dto.SourceIdentification = sourceIdentifier;
            dto.TargetIdentification = targetIdentifier;
            // Uses local time with its offset, so the stored timestamp keeps the device's offset.
            dto.TimeStamp = DateTimeOffset.Now;

            await _database.Connection
                .InsertOrReplaceAsync(dto);
        }

        /// <summary>
        /// Saves a tracking record for an session that has been migrated
        /// from one session identity to another identity.
        /// </summary>
        /// <param name="sourceIdentifier">
        /// The session identity that has been migrated from.
        /// </param>
        /// <param name="targetIdentifier">
        /// The sessions identity that has been migrated to.
        /// </param>
        /// <returns>
        /// A task representing the completion of the save operation.
        /// </returns>
        public async Task SaveSessionMigrationAsync(string sourceIdentifier, string targetIdentifier)
        {
            var dto = new SessionMigrationDTO();
            dto.SourceIdentification = sourceIdentifier;
            dto.TargetIdentification = targetIdentifier;
            dto.TimeStamp = DateTimeOffset.Now;

            await _database.Connection
                .InsertOrReplaceAsync(dto);
        }

        /// <summary>
        /// Initializing this provider initializes the shared database, which opens the connection
        /// and builds the schema.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            await _database.InitializeAsync();
        }

        #endregion
    }
}
