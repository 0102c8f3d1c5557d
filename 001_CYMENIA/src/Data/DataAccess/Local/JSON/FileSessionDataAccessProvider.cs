/*
 * Reads recorded sessions from JSON files in per-user folders. Each session has a meta file in a
 * target folder and a data file of the same name in that folder's "Data" subfolder. The save type
 * given to the constructor chooses the target tree: "Recordings" or "InProgress" under the user
 * folder that FileUserDataAccessProvider.GetUserFolderAsync returns. LoadAllAsync scans the meta
 * files to build summary records. LoadAsync merges one session's meta and data through
 * DataTransformer and wraps the result in an initialized Session. Save, delete and undo-delete
 * only fail. Backup copies each user's Recordings tree, and the folder helpers create any missing
 * directory, even on reads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Local.JSON.DTO;
using CYMENIA.Data.DataAccess.Local.JSON.Transform;
using CYMENIA.Data.Model;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.Data.DataAccess.Local.JSON
{
    /// <summary>
    /// A data access provider that stores session meta information and recording data separately and
    /// loads both when querying single or all session(s).
    /// File names for meta and data are identical; both are placed in different directories.
    /// </summary>
    internal class FileSessionDataAccessProvider : ISessionDataAccessProvider, IBackupProvider
    {
        /// <summary>
        /// LoadAllAsync skips a file with exactly this name when it lists meta files.
        /// </summary>
        public static readonly string DELETED_SESSION_META_NAME = "deleted_sessionmeta";
        public static readonly string DELETED_SESSION_NAME = "deleted_session";

        /// <summary>
        /// The type of session data that should be handled
        /// </summary>
        private readonly SessionSaveType _saveType;

        /// <summary>
        /// The save type is fixed for the life of the instance. Normal selects the Recordings tree;
        /// any other value selects InProgress.
        /// </summary>
        public FileSessionDataAccessProvider(SessionSaveType saveType)
        {
            _saveType = saveType;
        }

        /// <summary>
        /// Counts only the records that LoadAllAsync accepts, so unreadable files, other users'
        /// sessions and sessions without a start time are excluded. Every call reads all meta files
        /// again.
        /// </summary>
        public async Task<int> GetSessionCount(Athlete athlete)
        {
            IEnumerable<SessionRecord> sessions = await LoadAllAsync(athlete);
            return sessions.Count();
        }

        /// <see cref="ISessionDataAccessProvider.LoadAllAsync(Athlete)"/>
        /// No thread synchronicity!
        ///  Blocking (loading data from flash memory).
        public async Task<IEnumerable<SessionRecord>> LoadAllAsync(Athlete user)
        {
            // GetFiles is not recursive, so files in the Data subfolder are never read as meta.
            // The target folder is created if it is missing, so a new user gets an empty list
            // rather than an error.
            var metaFiles = Directory.GetFiles(await GetTargetFolder(user.Identification));

            var result = new List<SessionRecord>();
            // Any other file name in the folder is treated as a session meta file.
            foreach (string metaFile in metaFiles.Where(x => IsValidSessionFileName(Path.GetFileName(x))).ToArray())
            {
                try
                {
                    // throwErrors is true, so a malformed file raises an exception that the catch
                    // below logs. An empty file comes back as null, and the null then fails at
                    // meta.UserForSession and is logged the same way.
                    var meta = await JSONFileStorage.DeserializeAsync<SessionRecordDTO>(metaFile, true, DeJsonSerializerSettings);

                    // Only sessions whose stored user identification equals the requested one, by
                    // ordinal string comparison, are listed. A meta without a user is skipped and
                    // nothing is logged.
                    if (meta.UserForSession != null && meta.UserForSession.Identification.Equals(user.Identification))
                    {
                        // A session without a start time is dropped, because SessionRecord needs
                        // StartTime.Value.
                        if (meta.StartTime != null)
                        {
                            // A meta without a protocol plan gets the enum's default (zero) value.
                            ProtocolPlanType type = meta.ProtocolPlan != null ? meta.ProtocolPlan.Type : default(ProtocolPlanType);
                            // Every listed record is marked Complete, whatever the save type.
                            result.Add(new SessionRecord(meta.Identification, meta.Name, meta.StartTime.Value, type, SessionState.Complete));
                        }
                    }
                }
                catch (Exception err)
                {
                    // A failure in one file is logged, and the scan moves on to the next file.
                    Log.Error("Failed to load session meta. " + err.Message, err);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the meta file is absent or empty. A malformed meta or data file throws
        /// to the caller instead.
        /// </summary>
        public async Task<Session> LoadAsync(SessionManager sessionManager, Athlete user, string sessionIdentification)
        {
            SessionModel sessionData = await LoadSessionAsync(user, sessionIdentification);
            if (sessionData != null)
            {
                var session = new Session(sessionManager, sessionData);
                // The session is awaited through initialization before the caller receives it.
                await session.InitializeAsync();
                return session;
            }
            return null;
        }

        /// <summary>
        /// Because the method is async, the InvalidOperationException is stored in the returned
        /// task and surfaces when the task is awaited, not at the call. DeleteAsync and
        /// UndoDeleteAsync behave the same way.
        /// </summary>
        public async Task<bool> SaveAsync(Session session, bool metaOnly = false)
        {
            await Task.FromResult(true);
            throw new InvalidOperationException("json serialize deprecated");
        }

        public async Task DeleteAsync(Session session)
        {
            await Task.FromResult(true);
            throw new InvalidOperationException("json serialize deprecated");
        }

        public async Task<bool> UndoDeleteAsync(Athlete user)
        {
            await Task.FromResult(true);
            throw new InvalidOperationException("json serialize deprecated");
        }

        #region Helper

        private bool IsValidSessionFileName(string name)
        {
            // Excludes macOS Finder metadata files, the deleted-session marker, and any name
            // ending in ".bak" in any letter case.
            return name != ".DS_Store" && name != DELETED_SESSION_META_NAME && !name.EndsWith(".bak", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the folder for the given data save type.
        /// </summary>
        private async Task<string> GetTargetFolder(string userIdentifier)
        {
            // For user "42" this yields <appData>/Users/42/Recordings when the type is Normal, and
            // <appData>/Users/42/InProgress otherwise.
            return (_saveType == SessionSaveType.Normal) ? 
                await GetRecordingsFolderAsync(userIdentifier) : await GetRecordingsInProgressFolderAsync(userIdentifier);
        }

        private async Task<string> GetTargetDataFolder(string userIdentifier)
        {
            // This is the target folder plus "Data". It must stay parallel to GetTargetFolder,
            // because meta and data are matched only by their shared file name.
            return (_saveType == SessionSaveType.Normal) ?
                await GetRecordingsDataFolderAsync(userIdentifier) : await GetRecordingsDataInProgressFolderAsync(userIdentifier);
        }

        /// <summary>
        /// Each helper creates the folders it returns, so any call leaves the directory chain on
        /// disk.
        /// </summary>
        private static async Task<string> GetRecordingsFolderAsync(string userIdentifier)
        {
            string recordingsRoot = await FileUserDataAccessProvider.GetUserFolderAsync(userIdentifier);
            string recordingsFolder = Path.Combine(recordingsRoot, "Recordings");
            if (!Directory.Exists(recordingsFolder))
            {
                Directory.CreateDirectory(recordingsFolder);
            }

            return recordingsFolder;
        }

        /// <summary>
        /// For user "42" this gives &lt;appData&gt;/Users/42/Recordings/Data.
        /// </summary>
        private static async Task<string> GetRecordingsDataFolderAsync(string userIdentifier)
        {
            string recordingsRoot = await GetRecordingsFolderAsync(userIdentifier);
            string dataFolder = Path.Combine(recordingsRoot, "Data");
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }

            return dataFolder;
        }

        private static async Task<string> GetRecordingsInProgressFolderAsync(string userIdentifier)
        {
            string userRoot = await FileUserDataAccessProvider.GetUserFolderAsync(userIdentifier);
            string inProgressFolder = Path.Combine(userRoot, "InProgress");
            if (!Directory.Exists(inProgressFolder))
            {
                Directory.CreateDirectory(inProgressFolder);
            }

            return inProgressFolder;
        }

        private static async Task<string> GetRecordingsDataInProgressFolderAsync(string userIdentifier)
        {
            string inProgressFolder = await GetRecordingsInProgressFolderAsync(userIdentifier);
            string dataFolder = Path.Combine(inProgressFolder, "Data");
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }

            return dataFolder;
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// A new settings object is returned on each get. TypeNameHandling.None overrides the
        /// process-wide All set by JSONFileStorage, so any $type entries in these files are not
        /// used to pick types. Settings left unset here, such as the enum converter, still come
        /// from the defaults.
        /// </summary>
        private JsonSerializerSettings DeJsonSerializerSettings
        {
            get
            {
                return new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None };
            }
        }

        /// <summary>
        /// If the meta is missing, null is returned before the data file is read. A missing data
        /// file only yields a null data DTO, which is passed to the transformer as is.
        /// </summary>
        private async Task<SessionModel> LoadSessionAsync(Athlete user, string sessionIdentification)
        {
            // The same file that LoadAllAsync reads as SessionRecordDTO is read here as
            // SessionMetaDTO.
            SessionMetaDTO metaDTO = await LoadSessionMetaAsync(user, sessionIdentification);
            if (metaDTO == null)
            {
                return null;
            }

            SessionDataDTO dataDto = await LoadSessionDataAsync(user, sessionIdentification);
            SessionModel sessionModel = DataTransformer.Transform(metaDTO, dataDto);

            SessionMeta meta = sessionModel.Meta;
            if (meta != null)
            {
                // Sessions from the Normal tree are forced to Complete. InProgress sessions keep
                // whatever state the transformer produced.
                if (_saveType == SessionSaveType.Normal)
                {
                    meta.State = SessionState.Complete;
                }
                // ClearModified runs after the state assignment, so whatever it resets also covers
                // that assignment.
                meta.ClearModified();
            }

            return sessionModel;
        }

        private async Task<SessionMetaDTO> LoadSessionMetaAsync(Athlete user, string sessionIdentification)
        {
            string sessionMetaFilePath = Path.Combine(await GetTargetFolder(user.Identification), sessionIdentification);
            JsonSerializerSettings settings = DeJsonSerializerSettings;
            return await JSONFileStorage.DeserializeAsync<SessionMetaDTO>(sessionMetaFilePath, true, settings);
        }

        private async Task<SessionDataDTO> LoadSessionDataAsync(Athlete user, string sessionIdentification)
        {
            string sessionDataFilePath = Path.Combine(await GetTargetDataFolder(user.Identification), sessionIdentification);
            JsonSerializerSettings settings = DeJsonSerializerSettings;
            return await JSONFileStorage.DeserializeAsync<SessionDataDTO>(sessionDataFilePath, true, settings);
        }

        #endregion

        #region backup

        /// <summary>
        /// Only Recordings folders are backed up. InProgress trees and the user.json files, which
        /// FileUserDataAccessProvider backs up, are not included. A missing Users folder means
        /// nothing is copied.
        /// </summary>
        public async Task PerformBackupAsync(IBackupManager backup)
        {
            string appRoot = DefaultServiceLocator.Get<IFileSystemService>().ApplicationDataFolder;
            string usersRoot = Path.Combine(appRoot, "Users");
            if (Directory.Exists(usersRoot))
            {
                foreach (var userRoot in Directory.GetDirectories(usersRoot))
                {
                    var path = Path.Combine(userRoot, "Recordings");
                    if (Directory.Exists(path))
                    {
                        // appRoot is passed as the root, so item names are relative to the
                        // application data folder, for example "Users/42/Recordings/Data/s1".
                        await BackupDirectoryAsync(path, appRoot, backup);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first: the subfolders of each folder are written before its own files.
        /// </summary>
        private async Task BackupDirectoryAsync(string path, string rootPath, IBackupManager backup)
        {
            if (Directory.Exists(path))
            {
                foreach (string directory in Directory.GetDirectories(path))
                {
                    await BackupDirectoryAsync(directory, rootPath, backup);
                }

                foreach (string file in Directory.GetFiles(path))
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            using (var fileStream = File.Open(file, FileMode.Open, FileAccess.Read))
                            {
                                // Zero-length files are skipped, and no backup item is opened for
                                // them.
                                if (fileStream.Length > 0)
                                {
                                    // Replace removes every occurrence of the root text. Trim then
                                    // strips leading and trailing spaces and slashes, so
                                    // "/app/Users/42/Recordings/s1" with root "/app" becomes
                                    // "Users/42/Recordings/s1".
                                    var itemFile = file.Replace(rootPath, "").Trim(' ', '\\', '/');
                                    using (var itemStream = await backup.BeginItemAsync(itemFile))
                                    {
                                        fileStream.CopyTo(itemStream);
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // Any failure for one file, including in BeginItemAsync or the copy,
                            // is logged as a warning, and the backup goes on.
                            Log.Warning("error during session data backup: " + err.Message);
                        }
                    }
                }

            }
        }

        #endregion
    }
}
