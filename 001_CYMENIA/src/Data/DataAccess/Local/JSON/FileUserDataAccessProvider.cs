/*
 * Reads athletes from per-user folders under "Users" in the application data folder. Each folder
 * holds a user.json that is deserialized to UserDTO and converted with DataTransformer.
 * LoadAllAsync enumerates the folders and calls LoadAsync for each one that contains user.json.
 * The static GetUserFolderAsync is also used by the session provider, so both resolve the same
 * Users/<id> path, with "null" standing for an empty id. Saving, deleting and all sync members
 * throw. Backup copies only the top-level files of each user folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Local.JSON.DTO;
using CYMENIA.Data.DataAccess.Local.JSON.Transform;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.Data.DataAccess.Local.JSON
{
    /// <summary>
    /// A data access provider that stores user information in single JSON files
    /// for every user below a directory named "Users". 
    /// </summary>
    public class FileUserDataAccessProvider : BaseInitializable, IAthleteDataAccessProvider, ISyncEntityProvider<Athlete>, ISyncEntityRepository<Athlete>, IBackupProvider
    {
        /// <summary>
        /// Each user's data file. LoadAllAsync treats a folder as a user only if this file exists.
        /// </summary>
        private const string FileName = "user.json";
        private const string UNASSIGNED_ID_FOLDER = "null"; // if no user is assigned to a session a folder named 'null' is used for the default user

        /// <summary>
        /// There is no setup work. The awaited task completes at once.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            await Task.FromResult(true);
        }

        #region IDataProvider
        /// <see cref="IDataProvider.LoadAllAsync(Organization)"/>
        public async Task<List<Athlete>> LoadAllAsync(string organizationIdentifier, bool includeDeleted = true)
        {
            var result = new List<Athlete>();
            IFileSystemService fileSystemService = DefaultServiceLocator.Get<IFileSystemService>();
            
            string applicationFolder = fileSystemService.ApplicationDataFolder; 
            string usersRootFolder = Path.Combine(applicationFolder, "Users");

            // The folder is created on first use so that GetDirectories does not throw. The result
            // is then empty.
            if (!Directory.Exists(usersRootFolder))
            {
                Directory.CreateDirectory(usersRootFolder);
            }

            // get subdirectories; each user has their own subdirectory
            var directories = Directory.GetDirectories(usersRootFolder);
            // The folder name is used as the user id, so the "null" folder is loaded under the id
            // "null".
            foreach (string directory in directories)
            {
                try
                {
                    // laod each user's data
                    var id = Path.GetFileName(directory);
                    // LoadAsync returns an empty Athlete when a folder has no user.json, so such
                    // folders are skipped here.
                    if (!File.Exists(Path.Combine(directory, FileName)))
                    {
                        continue;
                    }
                    // LoadAsync rethrows deserialization errors. The catch below swallows them, so
                    // that user is left out of the result.
                    var user = await LoadAsync(organizationIdentifier, id);
                    result.Add(user);
                }
                catch (Exception)
                {
                    // NOTE: don't stop on failure to load a single user
                }
            }
            return result;
        }
        #endregion

        #region IUserProvider

        /// <see cref="IUserProvider.LoadAsync(Organization, string)"/>
        public async Task<Athlete> LoadAsync(string organizationIdentifier, string userIdentifier)
        {
            // LoadAsync creates the folder even for an unknown id, which leaves an empty
            // directory. LoadAllAsync later skips that directory because it has no user.json.
            var folder = await GetUserFolderAsync(string.IsNullOrEmpty(userIdentifier) ? UNASSIGNED_ID_FOLDER : userIdentifier);
            string filePath = Path.Combine(folder, FileName);

            var settings = DeJsonSerializerSettings;
            // A missing or empty file gives null. Malformed JSON throws, because throwErrors is
            // true.
            var userDTO  = await JSONFileStorage.DeserializeAsync<UserDTO>(filePath, true, settings);
            if (userDTO != null)
            {
                var athlete = DataTransformer.Transform(userDTO);
                // A null name is replaced with an empty string, so callers never see a null Name
                // from a loaded user.
                athlete.Name = athlete.Name ?? String.Empty;
                return athlete;
            }

            // When no file exists, a new default Athlete is returned instead of null.
            return new Athlete();
        }

        /// <see cref="IUserProvider.SaveAsync(CYMENIA.Data.Athlete)"/>
        public async Task SaveAsync(Athlete user)
        {
            // The exception is stored in the returned task, and DeleteAsync below works the same
            // way.
            await Task.FromResult(true);
            throw new InvalidOperationException("json serialize deprecated");
        }

        /// <see cref="IUserProvider.DeleteAsync(CYMENIA.Data.Athlete)"/>
        public async Task DeleteAsync(Athlete user)
        {
            await Task.FromResult(true);
            throw new InvalidOperationException("json serialize deprecated");
        }

        #endregion

        #region Helper

        /// <summary>
        /// Gets a user folder. Creates if necessary.
        /// </summary>
        public static async Task<string> GetUserFolderAsync(string ident)
        {
            // The id is used as a path segment as given. For example, "" maps to
            // <appData>/Users/null and "42" to <appData>/Users/42, and both folders are created
            // when missing.
            var fileSystemService = DefaultServiceLocator.Get<IFileSystemService>();
            // Check the applications data directory
            string appRoot = fileSystemService.ApplicationDataFolder;
            string usersRoot = Path.Combine(appRoot, "Users");
            if (!Directory.Exists(usersRoot))
            {
                Directory.CreateDirectory(usersRoot);
            }

            var userFolderPath = Path.Combine(usersRoot, string.IsNullOrEmpty(ident) ? UNASSIGNED_ID_FOLDER : ident);
            if (!Directory.Exists(userFolderPath))
            {
                Directory.CreateDirectory(userFolderPath);
            }

            await Task.FromResult(true);
            return userFolderPath;
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// A fresh instance on every get. It turns off type-name handling for user files but keeps
        /// the other process-wide defaults.
        /// </summary>
        private JsonSerializerSettings DeJsonSerializerSettings
        {
            get
            {
                return new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None };
            }
        }

        #endregion

        #region Sync

        /// <summary>
        /// The getter throws as soon as the property is read.
        /// </summary>
        public string Name => throw new NotImplementedException();

        /// <summary>
        /// Unlike the async methods above, these sync members are not async. They throw
        /// NotImplementedException at the call itself instead of returning a faulted task.
        /// </summary>
        public Task<Athlete> FindOrCreateAsync(SyncEntityContext context, string entityId, bool orCreate = true)
        {
            throw new NotImplementedException();
        }

        public Task<SyncEntityDelta<Athlete>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            throw new NotImplementedException();
        }

        public Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<Athlete> delta)
        {
            throw new NotImplementedException();
        }

        public Task<SyncEntityVersion> GetLatestVersionAsync(SyncEntityContext context, SyncEntityProviderMode mode)
        {
            throw new NotImplementedException();
        }

        public Task<SyncEntityHandle?> GetSyncHandleAsync(SyncEntityProviderMode mode, Athlete entity)
        {
            throw new NotImplementedException();
        }

        public Task<Athlete> GetEntityFromSyncHandleAsync(SyncEntityProviderMode mode, SyncEntityHandle handle)
        {
            throw new NotImplementedException();
        }

        public Task<Athlete> GetEntityAsync(SyncEntityContext context, string entityId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region backup

        /// <summary>
        /// GetFiles is not recursive, so only files directly in each user folder, such as
        /// user.json, are copied. The Recordings subtree is left to the session provider.
        /// </summary>
        public async Task PerformBackupAsync(IBackupManager backup)
        {
            var fileSystemService = DefaultServiceLocator.Get<IFileSystemService>();
            string appRoot = fileSystemService.ApplicationDataFolder;
            string usersRoot = Path.Combine(appRoot, "Users");
            if (Directory.Exists(usersRoot))
            {
                foreach (string directory in Directory.GetDirectories(usersRoot))
                {
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        if (File.Exists(file))
                        {
                            try
                            {
                                using (var fileStream = File.Open(file, FileMode.Open, FileAccess.Read))
                                {
                                    if (fileStream.Length > 0)
                                    {
                                        // Item names are relative to the application data folder,
                                        // for example "Users/42/user.json".
                                        var itemFile = file.Replace(appRoot, "").Trim(' ', '\\', '/');
                                        using (var itemStream = await backup.BeginItemAsync(itemFile))
                                        {
                                            fileStream.CopyTo(itemStream);
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                // A failure on one file is logged as a warning, and the remaining
                                // files are still copied.
                                Log.Warning("error during user data backup: " + err.Message);
                            }
                        }
                    }

                }
            }
        }

        #endregion
    }
}
