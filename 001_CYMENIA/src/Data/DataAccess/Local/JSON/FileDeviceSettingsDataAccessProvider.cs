using System;
using System.IO;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.JSON
{
    /// <summary>
    /// A data access provider that stores device settings in individual JSON files below the 'Settings' directory.
    /// </summary>
    public class FileDeviceSettingsDataAccessProvider : IDeviceSettingsDataAccessProvider
    {

        /// <see cref="IDeviceSettingsDataAccessProvider.LoadAsync(string)"/>
        /// No thread synchronicity!
        /// Blocking (loading data from flash memory).
        public async Task<DeviceSettingsData> LoadAsync(string deviceIdentification)
        {
            // Stays null when the file is missing, empty or fails to parse, because the call below
            // does not pass throwErrors.
            DeviceSettingsData data = null;
            
            string deviceSettingsRoot = await GetSettingsFolderAsync();
            // The device identification is used directly as the file name, giving one settings
            // file per device.
            string deviceSettingsFile = Path.Combine(deviceSettingsRoot, deviceIdentification);

            if (File.Exists(deviceSettingsFile))
            {
                data = await JSONFileStorage.DeserializeAsync<DeviceSettingsData>(deviceSettingsFile);
            }

            // Callers never get null: a missing, empty or unreadable file yields fresh settings
            // for this device.
            return data ?? new DeviceSettingsData(deviceIdentification);
        }

        /// <see cref="IDeviceSettingsDataAccessProvider.SaveAsync(DeviceSettingsData)"/>
        /// No thread synchronicity!
        /// Blocking (saving data to flash memory).
        public async Task SaveAsync(DeviceSettingsData data)
        {
            string deviceIdentification = data.DeviceIdentification;
            // Only folder and file errors inside this block are logged and swallowed; a null data
            // argument throws on the line above.
            try
            {
                string deviceSettingsRoot = await GetSettingsFolderAsync();
                string deviceSettingsFile = Path.Combine(deviceSettingsRoot, deviceIdentification);

                await JSONFileStorage.SerializeAsync(deviceSettingsFile, data);
            }
            catch (Exception err)
            {
                Log.Error(err.Message, err);
            }
        }

        /// <summary>
        /// Asynchronously gets the device settings data folder path.
        /// </summary>
        /// <returns>The settings data folder path.</returns>
        private async Task<string> GetSettingsFolderAsync()
        {
            var fileSystemService = DefaultServiceLocator.Get<IFileSystemService>();

            // Check the applications data directory
            string appRoot = fileSystemService.ApplicationDataFolder;
            string settingsFolder = Path.Combine(appRoot, "Settings");
            if (!Directory.Exists(settingsFolder))
            {
                Directory.CreateDirectory(settingsFolder);
            }

            // Awaiting a completed task never yields, so all folder work above runs synchronously
            // on the caller's thread.
            await Task.FromResult(true);

            return settingsFolder;
        }
    }
}
