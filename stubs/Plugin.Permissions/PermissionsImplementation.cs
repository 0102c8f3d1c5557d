// Stand-in for Plugin.Permissions: receives the activity's permission results, which the person answered on the Android stand-in's permission dialog (Activity.RequestPermissions); no request of this plugin waits for them.
using Android.Content.PM;

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}
	}
}
