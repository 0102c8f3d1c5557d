using System;

namespace CYMENIA.Data.DataAccess
{
    /// <summary>
    /// Base folder path for the application's data files.
    /// </summary>
    public interface IFileSystemService
    {
        String ApplicationDataFolder { get; }

        /// <summary>
        /// Free space, in whole MB, of the drive that holds the application's data folder.
        /// </summary>
        double GetRemainingStorageMB() => new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(ApplicationDataFolder)) ?? "/").AvailableFreeSpace / 1024 / 1024;
    }
}
