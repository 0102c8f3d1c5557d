// Stand-in for Plugin.Permissions: receives the activity's permission results (answered by Android.Content.PM.PermissionPolicy).
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		readonly Dictionary<string, Permission> _results = new Dictionary<string, Permission>();

		/// <summary>The last result seen for a permission, or null.</summary>
		public Permission? LastResult(string permission)
		{
			lock (_results) return _results.TryGetValue(permission, out var p) ? p : (Permission?)null;
		}

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			if (permissions == null || grantResults == null) return;
			lock (_results)
				for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
					_results[permissions[i]] = grantResults[i];
		}
	}
}
