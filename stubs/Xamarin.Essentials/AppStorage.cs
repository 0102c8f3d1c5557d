// Stand-in for Xamarin.Essentials: the app's storage folder ($CYMENIA_APP_DIR, default ~/.cymenia) and its outbox.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    static class AppStorage
    {
        public static string Root
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CYMENIA_APP_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cymenia");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string Sub(string name)
        {
            var dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A new, empty folder under outbox/ for one share or message.
        public static string NewOutboxFolder(string kind)
        {
            var outbox = Sub("outbox");
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
            for (int i = 0; ; i++)
            {
                var dir = Path.Combine(outbox, i == 0 ? $"{kind}-{stamp}" : $"{kind}-{stamp}-{i}");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    return dir;
                }
            }
        }
    }
}
