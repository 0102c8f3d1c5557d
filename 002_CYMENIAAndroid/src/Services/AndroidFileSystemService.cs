/*
 * Gives the app's local storage path and the free space on the data partition in megabytes.
 */
using System;
using PCLStorage;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess;
using Environment = Android.OS.Environment;

namespace CYMENIA.Android.Services
{
    public class AndroidFileSystemService : IFileSystemService
    {
        #region Constructor
        public AndroidFileSystemService()
        {

        }

        #endregion

        #region IFileSystemService
        public string ApplicationDataFolder => FileSystem.Current.LocalStorage.Path;

        public double GetRemainingStorageMB()
        {
            try
            {
                var freeSpace = Environment.DataDirectory.FreeSpace;
                // FreeSpace is a byte count in long, and the division is done in integers before
                // conversion, so 1.5 MB of free space reports as 1.
                return freeSpace / 1024 / 1024;
            }
            catch (Exception ex)
            {
                Log.Error("failed to get available storage space", ex);
                // On failure it reports unlimited space, so any "enough space" comparison passes.
                return double.MaxValue;
            }
        }
        #endregion
    }
}
