// Stand-in for Xamarin.Essentials MediaPicker: the photo gallery is $CYMENIA_APP_DIR/Pictures; picking takes its newest picture, an empty gallery is a cancelled pick.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };

        public static Task<FileResult> PickPhotoAsync()
        {
            var gallery = AppStorage.Sub("Pictures");
            // Takes the newest image file by write time without asking, where Essentials lets the
            // user choose from the gallery.
            var newest = new DirectoryInfo(gallery).GetFiles()
                .Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            if (newest == null)
            {
                Console.WriteLine($"[media] no picture in {gallery}, pick cancelled");
                return Task.FromResult<FileResult>(null);
            }
            Console.WriteLine("[media] picked " + newest.FullName);
            return Task.FromResult(new FileResult(newest.FullName));
        }
    }
}
