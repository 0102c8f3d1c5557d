// Stand-in for Xamarin.Essentials FileSystem: app folders under $CYMENIA_APP_DIR.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => AppStorage.Sub("cache");
    }
}
