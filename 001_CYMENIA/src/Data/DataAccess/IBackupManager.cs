/*
 * Supplies a stream for each backup item, keyed by its path.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess
{
    public interface IBackupManager
    {
        Task<Stream> BeginItemAsync(String path);
    }
}
