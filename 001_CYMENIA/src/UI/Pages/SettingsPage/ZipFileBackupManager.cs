/*
 * Writes backup items into a zip archive on a stream the caller supplies. Begin opens the archive,
 * each BeginItemAsync returns a writable stream for a new entry, and End disposes the archive but
 * leaves the target stream open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class ZipFileBackupManager : IBackupManager
    {
        ZipArchive zip;

        public ZipFileBackupManager()
        {
        }

        public void Begin(Stream targetStream)
        {
            zip = new ZipArchive(targetStream, ZipArchiveMode.Create, true);
        }

        public void End()
        {
            zip.Dispose();
        }

        public async Task<Stream> BeginItemAsync(string path)
        {
            return await Task.FromResult(zip.CreateEntry(path).Open());
        }
    }
}
