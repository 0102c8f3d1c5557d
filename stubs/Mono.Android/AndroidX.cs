// Stand-in for Mono.Android: AndroidX (AppCompat, Core compat helpers, FileProvider) and Material Snackbar.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public interface IOnRequestPermissionsResultCallback
		{
			void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults);
		}

		/// <summary>True after the permission was asked for and refused, as on Android.</summary>
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
			activity.ShouldShowRequestPermissionRationale(permission);

		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
			activity.RequestPermissions(permissions, requestCode);
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
	}

	public class FileProvider : Java.Lang.Object
	{
		/// <summary>A content: uri for a file inside the app's storage.</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			var full = file.AbsolutePath;
			// The only allowed root is HostEnvironment.AppDir, checked by string prefix, not the
			// provider's configured paths as on Android.
			var root = System.IO.Path.GetFullPath(HostEnvironment.AppDir);
			if (!full.StartsWith(root, System.StringComparison.Ordinal))
				throw new System.ArgumentException("Failed to find configured root that contains " + full);
			return Android.Net.Uri.ForContent(authority, full);
		}
	}
}

namespace Google.Android.Material.Snackbar
{
	public class Snackbar : Java.Lang.Object
	{
		public const int LengthLong = 0;

		Snackbar(string text, int duration) { Text = text; Duration = duration; }

		public string Text { get; }
		public int Duration { get; }

		/// <summary>
		/// The view is ignored and Show only prints the text, unlike Material, which shows a bar on
		/// screen.
		/// </summary>
		public static Snackbar Make(global::Android.Views.View view, string text, int duration) => new Snackbar(text, duration);

		/// <summary>Prints "[snackbar] TEXT" through HostEnvironment.Print.</summary>
		public void Show() => HostEnvironment.Print("[snackbar] " + Text);
	}
}
