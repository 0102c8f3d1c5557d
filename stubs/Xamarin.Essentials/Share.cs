// Stand-in for Xamarin.Essentials Share: each share request is copied into a new folder under $CYMENIA_APP_DIR/outbox/.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public ShareFile File { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentException("A file is required.", nameof(request));
            if (!System.IO.File.Exists(request.File.FullPath))
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);

            // Copies the file into a fresh outbox folder instead of opening the system share
            // sheet, as Essentials does.
            var dir = AppStorage.NewOutboxFolder("share");
            System.IO.File.Copy(request.File.FullPath, Path.Combine(dir, Path.GetFileName(request.File.FullPath)));
            Console.WriteLine($"[share] {Path.GetFileName(request.File.FullPath)} -> {dir}");
            return Task.CompletedTask;
        }
    }
}
