/*
 * Loads and saves the app Configuration as config.json in the file system service's application
 * data folder, converting between Configuration and ConfigurationDTO with DataTransformer in both
 * directions. Each call resolves IFileSystemService from DefaultServiceLocator itself, so the
 * provider keeps no state and the two methods can be called in any order.
 */
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.JSON
{
    public class FileConfigurationDataAccessProvider : IConfigurationDataAccessProvider
    {      
        private const string FileName = "config.json";

        public async Task<Configuration> LoadAsync()
        {
            // setup
            var fileSystem = DefaultServiceLocator.Get<IFileSystemService>();
            var fp = Path.Combine(fileSystem.ApplicationDataFolder, FileName);
            var settings = DeJsonSerializerSettings;

            // load
            var dto = await JSONFileStorage.DeserializeAsync<DTO.ConfigurationDTO>(fp, false, settings);

            // When deserialization yields null, callers get a fresh default Configuration instead
            // of null.
            return dto != null ? Transform.DataTransformer.Transform(dto) : new Configuration();
        }

        public async Task SaveAsync(Configuration config)
        {
            // setup
            var fileSystem = DefaultServiceLocator.Get<IFileSystemService>();
            var fp = Path.Combine(fileSystem.ApplicationDataFolder, FileName);

            // save
            var dto = Transform.DataTransformer.Transform(config);
            await JSONFileStorage.SerializeAsync(fp, dto, false);
        }

        /// <summary>
        /// Builds a new settings object on each read; TypeNameHandling.None keeps Newtonsoft from
        /// choosing classes by type names in the file. SaveAsync passes no settings at all.
        /// </summary>
        private JsonSerializerSettings DeJsonSerializerSettings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        };
    }
}
