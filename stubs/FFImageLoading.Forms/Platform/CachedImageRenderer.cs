// Stand-in for FFImageLoading.Forms.Platform.CachedImageRenderer: the host's start-up call; images need no native loader here.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
