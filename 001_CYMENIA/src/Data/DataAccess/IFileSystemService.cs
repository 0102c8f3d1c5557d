using System;

namespace CYMENIA.Data.DataAccess
{
    /// <summary>
    /// Base folder path for the application's data files.
    /// </summary>
    public interface IFileSystemService
    {
        String ApplicationDataFolder { get; }
    }
}
