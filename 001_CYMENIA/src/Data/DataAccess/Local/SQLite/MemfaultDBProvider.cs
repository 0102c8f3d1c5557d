/*
 * Keeps MemfaultPacket chunks in their own SQLite file under a "DB" folder in the application data
 * folder. Initialization opens the connection and creates the table. The other methods save, list,
 * count, delete and clear chunks over that connection. Connection is null before initialization
 * and after disposal. Only SaveChunk checks for that; the other chunk methods use Connection
 * directly.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    public class MemfaultDBProvider : BaseInitializable
    {
        private SQLiteAsyncConnection _connection;

        public MemfaultDBProvider()
        {
        }

        protected override async Task OnInitializeAsync()
        {
            await SetConnectionAsync();
        }

        /// <summary>
        /// CloseAsync is started but not awaited, and the field is cleared straight away.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            if (_connection != null)
            {
                _connection.CloseAsync();
                _connection = null;
            }
        }

        public SQLiteAsyncConnection Connection => _connection;

        /// <summary>
        /// Can be called again: an open connection is closed before a new one replaces it. Passing
        /// false makes sqlite-net store DateTime values as text, not ticks.
        /// </summary>
        public async Task SetConnectionAsync()
        {
            var databaseFolderPath = await GetDatabaseFolderPathAsync();
            var databaseFileName = GetDatabaseFileName();
            string fullDatabasePath = Path.Combine(databaseFolderPath, databaseFileName);

            if (_connection != null)
            {
                await _connection.CloseAsync();
                _connection = null;
            }

            _connection = new SQLiteAsyncConnection(fullDatabasePath, false);

            // CreateTableAsync creates the table when it is missing and adds any missing columns,
            // so existing chunks survive.
            await SetupDatabaseSchema();
        }

        /// <summary>
        /// Creates the folder on first use. The awaited Task.FromResult is already complete, so the
        /// method runs synchronously.
        /// </summary>
        public async Task<string> GetDatabaseFolderPathAsync()
        {
            var fileSystem = DefaultServiceLocator.Get<IFileSystemService>();
            var privateFolderPath = fileSystem.ApplicationDataFolder;
            var databaseFolderPath = Path.Combine(privateFolderPath, "DB");

            if (!Directory.Exists(databaseFolderPath))
            {
                Directory.CreateDirectory(databaseFolderPath);
            }

            await Task.FromResult(true);

            return databaseFolderPath;
        }

        public string GetDatabaseFileName()
        {
            return "memfault-VO2Data.db";
        }

        public async Task<List<MemfaultPacket>> GetChunks()
        {
            // The table name comes from the class name, matching the table that CreateTableAsync
            // makes for MemfaultPacket.
            var builder = new SQLBuilder("select * from " + typeof(MemfaultPacket).Name);
            var query = builder.Create();
            return await Connection.QueryAsync<MemfaultPacket>(query);
        }

        public async Task<int> CountChunks()
        {
            var builder = new SQLBuilder("select count(*) from " + typeof(MemfaultPacket).Name);
            var query = builder.Create();
            return await Connection.ExecuteScalarAsync<int>(query);
        }

        public async Task<Boolean> SaveChunk(MemfaultPacket packet)
        {
            if ((packet == null) || (Connection == null))
            {
                return false;
            }

            // InsertAsync returns the number of rows added, so success means exactly one.
            int rowsReturned = await Connection.InsertAsync(packet);
            return (rowsReturned == 1);
        }

        /// <summary>
        /// Removes the given chunks, matched by serial number, packet number and content, once they
        /// have been uploaded.
        /// </summary>
        public async Task DeleteChunks(IEnumerable<MemfaultPacket> packets)
        {
            // Runs one delete per packet, outside any transaction. Every row equal in serial
            // number, packet number and raw chunk is removed, including duplicates.
            var query = "delete from " + typeof(MemfaultPacket).Name + " where SerialNumber = ? and PacketNumber = ? and RawChunk = ?";
            foreach (var packet in packets)
            {
                await Connection.ExecuteAsync(query, packet.SerialNumber, packet.PacketNumber, packet.RawChunk);
            }
        }

        /// <summary>
        /// Empties the table but keeps it.
        /// </summary>
        public async Task ClearDatabase()
        {
            await Connection.DeleteAllAsync<MemfaultPacket>();
        }

        private async Task SetupDatabaseSchema()
        {
            await _connection.CreateTableAsync<MemfaultPacket>();
        }
    }
}
