// Stand-in for FFImageLoading.Forms.Platform (Android): the renderer's start-up call.
namespace FFImageLoading.Forms.Platform
{
	public class CachedImageRenderer
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(bool? enableFastRenderer) => IsInitialized = true;
	}
}
