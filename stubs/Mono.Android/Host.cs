// Stand-in for Mono.Android: where the app's storage lives and where host-visible output goes.
using System;
using System.IO;

namespace Android.App
{
	/// <summary>Seam for the host program: app storage root and the line output of browser, snackbar, outbox.</summary>
	public static class HostEnvironment
	{
		static string s_appDir;

		/// <summary>$CYMENIA_APP_DIR, default ~/.cymenia (created on first use).</summary>
		public static string AppDir
		{
			get
			{
				if (s_appDir == null)
				{
					var dir = System.Environment.GetEnvironmentVariable("CYMENIA_APP_DIR");
					if (string.IsNullOrEmpty(dir))
						dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".cymenia");
					s_appDir = Path.GetFullPath(dir);
				}
				Directory.CreateDirectory(s_appDir);
				return s_appDir;
			}
			set { s_appDir = value == null ? null : Path.GetFullPath(value); }
		}

		/// <summary>Prints one line for the person at the screen ("[browser] URL" etc.). Default: stdout.</summary>
		public static Action<string> Print { get; set; } = line => Console.WriteLine(line);

		internal static string Dir(params string[] parts)
		{
			var path = AppDir;
			foreach (var p in parts) path = Path.Combine(path, p);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>Dark mode when CYMENIA_NIGHT_MODE=1.</summary>
		public static bool NightMode => System.Environment.GetEnvironmentVariable("CYMENIA_NIGHT_MODE") == "1";
	}
}
