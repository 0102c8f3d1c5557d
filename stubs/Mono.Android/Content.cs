// Stand-in for Mono.Android: Android.Content (Context, Intent), Android.Net.Uri, PM, Res, Provider, Locations, Manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string LocationService = "location";
		public const string BluetoothService = "bluetooth";

		protected Context() { }
		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual Context ApplicationContext => (Context)Application.Context ?? this;
		/// <summary>
		/// The package name is a fixed string here, whereas Android returns the name of the
		/// installed app's own package.
		/// </summary>
		public virtual string PackageName => "com.peldetix.peldetix";
		/// <summary>
		/// This stub hands back the shared system resources, while Android gives the app its own
		/// resources.
		/// </summary>
		public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
		public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

		/// <summary>
		/// This stub maps the files directory to a "files" folder under the host's app directory,
		/// creating it on each read; on Android it is the app's private internal storage.
		/// </summary>
		public virtual Java.IO.File FilesDir => new Java.IO.File(HostEnvironment.Dir("files"));

		/// <summary>
		/// Only the location and bluetooth names give a service here; any other name gives null,
		/// while Android returns the matching system service for every name it knows.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LocationService: return Android.Locations.LocationManager.Instance;
				case BluetoothService: return Android.Bluetooth.BluetoothManager.Instance;
				default: return null;
			}
		}

		/// <summary>
		/// Grants are read from the host's saved grant list, not from Android's package manager, so
		/// a permission counts as granted only once it is recorded there.
		/// </summary>
		public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) =>
			Android.Content.PM.PermissionGrants.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

		/// <summary>
		/// Send/SendMultiple/SendTo write the message and its files to $CYMENIA_APP_DIR/outbox/NEW/;
		/// View of an app file (a PDF, ...) copies it into $CYMENIA_APP_DIR/viewer/NEW/ as the viewer app
		/// would show it and prints "[viewer] TYPE PATH", any other View prints "[browser] URL";
		/// a chooser starts the intent it wraps.
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			if (intent.Action == Intent.ActionChooser && intent.GetExtra(Intent.ExtraIntent) is Intent inner)
			{
				intent = inner;
			}
			switch (intent.Action)
			{
				case Intent.ActionSend:
				case Intent.ActionSendMultiple:
				case Intent.ActionSendTo:
					var folder = Outbox.Write(intent);
					HostEnvironment.Print("[outbox] " + folder);
					break;
				case Intent.ActionView when intent.Data?.LocalPath != null && File.Exists(intent.Data.LocalPath):
					var shown = Path.Combine(HostEnvironment.Dir("viewer", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")), Path.GetFileName(intent.Data.LocalPath));
					File.Copy(intent.Data.LocalPath, shown, true);
					HostEnvironment.Print("[viewer] " + intent.Type + " " + shown);
					break;
				case Intent.ActionView:
					HostEnvironment.Print("[browser] " + intent.DataString);
					break;
				default:
					HostEnvironment.Print("[intent] " + intent.Action + " " + intent.DataString);
					break;
			}
		}
	}

	static class Outbox
	{
		static int s_count;

		internal static string Write(Intent intent)
		{
			var name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + System.Threading.Interlocked.Increment(ref s_count);
			var folder = HostEnvironment.Dir("outbox", name);

			var to = new List<string>();
			if (intent.Data != null && intent.Data.Scheme == "mailto")
				to.AddRange(intent.Data.SchemeSpecificPart.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
			if (intent.GetExtra(Intent.ExtraEmail) is string[] addresses) to.AddRange(addresses);

			var text = new StringBuilder();
			text.AppendLine("Action: " + intent.Action);
			if (intent.Type != null) text.AppendLine("Type: " + intent.Type);
			text.AppendLine("To: " + string.Join(", ", to));
			if (intent.GetExtra(Intent.ExtraCc) is string[] cc) text.AppendLine("Cc: " + string.Join(", ", cc));
			text.AppendLine("Subject: " + intent.GetStringExtra(Intent.ExtraSubject));

			var files = new List<Android.Net.Uri>();
			switch (intent.GetExtra(Intent.ExtraStream))
			{
				case Android.Net.Uri uri: files.Add(uri); break;
				case IEnumerable<IParcelable> list: files.AddRange(list.OfType<Android.Net.Uri>()); break;
			}
			foreach (var uri in files)
			{
				var source = uri.LocalPath;
				if (source == null || !File.Exists(source)) { text.AppendLine("Missing-Attachment: " + uri); continue; }
				var target = Path.Combine(folder, Path.GetFileName(source));
				File.Copy(source, target, true);
				text.AppendLine("Attachment: " + Path.GetFileName(source));
			}
			text.AppendLine();
			text.AppendLine(intent.GetStringExtra(Intent.ExtraText));
			File.WriteAllText(Path.Combine(folder, "message.txt"), text.ToString());
			return folder;
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		GrantWriteUriPermission = 0x2,
		NewTask = 0x10000000,
		MultipleTask = 0x8000000,
		ClearTop = 0x4000000,
		SingleTop = 0x20000000,
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionSendTo = "android.intent.action.SENDTO";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraCc = "android.intent.extra.CC";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
		readonly HashSet<string> _categories = new HashSet<string>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string DataString => Data?.ToString();
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public ICollection<string> Categories => _categories;

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public Intent AddCategory(string category) { _categories.Add(category); return this; }
		public bool HasCategory(string category) => _categories.Contains(category);
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		/// <summary>
		/// Android's SetType also clears any data set before; this stub keeps Data as it was.
		/// </summary>
		public Intent SetType(string type) { Type = type; return this; }
		/// <summary>
		/// Android's SetData also clears any type set before by SetType; this stub leaves Type
		/// unchanged.
		/// </summary>
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

		public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { _extras[name] = value; return this; }
		public Intent PutExtra(string name, IParcelable value) { _extras[name] = value; return this; }
		public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { _extras[name] = value?.ToList(); return this; }

		public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;
		public object GetExtra(string name) => _extras.TryGetValue(name, out var v) ? v : null;
	}

	/// <summary>
	/// This stub's resolver has no members, so it can only be passed along, as to
	/// Settings.Secure.GetInt.
	/// </summary>
	public class ContentResolver : Java.Lang.Object { }

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}
}

namespace Android.Content.PM
{
	public enum Permission { Granted = 0, Denied = -1 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, UiMode = 0x200, Keyboard = 0x10, KeyboardHidden = 0x20 }

	/// <summary>
	/// The runtime permissions the person allowed, kept in $CYMENIA_APP_DIR/permissions.txt as
	/// Android keeps grants, and those refused in this run (for the rationale check).
	/// </summary>
	internal static class PermissionGrants
	{
		static readonly object s_lock = new object();
		static HashSet<string> s_granted;
		static readonly HashSet<string> s_denied = new HashSet<string>();

		static string FilePath => Path.Combine(Android.App.HostEnvironment.AppDir, "permissions.txt");

		static HashSet<string> Granted
		{
			get
			{
				if (s_granted == null)
					s_granted = File.Exists(FilePath) ? new HashSet<string>(File.ReadAllLines(FilePath).Where(l => l.Length > 0)) : new HashSet<string>();
				return s_granted;
			}
		}

		public static bool IsGranted(string permission) { lock (s_lock) return Granted.Contains(permission); }

		public static bool WasDenied(string permission) { lock (s_lock) return s_denied.Contains(permission); }

		/// <summary>Records the person's answer to a permission dialog.</summary>
		public static void Record(string permission, Permission result)
		{
			lock (s_lock)
			{
				if (result == Permission.Granted) { Granted.Add(permission); s_denied.Remove(permission); }
				else { Granted.Remove(permission); s_denied.Add(permission); }
				File.WriteAllLines(FilePath, Granted);
			}
		}
	}
}

namespace Android.Content.Res
{
	[Flags]
	public enum UiMode
	{
		TypeUndefined = 0, TypeNormal = 1, TypeMask = 0x0f,
		NightUndefined = 0, NightNo = 0x10, NightYes = 0x20, NightMask = 0x30,
	}

	public class Configuration : Java.Lang.Object
	{
		public UiMode UiMode { get; set; }
	}

	public class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();

		/// <summary>Night mode follows CYMENIA_NIGHT_MODE=1 at each read.</summary>
		public Configuration Configuration => new Configuration
		{
			UiMode = UiMode.TypeNormal | (Android.App.HostEnvironment.NightMode ? UiMode.NightYes : UiMode.NightNo)
		};
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string _text;

		Uri(string text, string localPath) { _text = text; LocalPath = localPath; }

		/// <summary>The file behind a file: or FileProvider content: uri, else null.</summary>
		internal string LocalPath { get; }

		public static Uri Parse(string uriString)
		{
			string local = null;
			if (uriString.StartsWith("file://", StringComparison.Ordinal)) local = new System.Uri(uriString).LocalPath;
			return new Uri(uriString, local);
		}

		public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri, file.AbsolutePath);

		internal static Uri ForContent(string authority, string fullPath) =>
			new Uri("content://" + authority + "/files/" + System.Uri.EscapeDataString(System.IO.Path.GetFileName(fullPath)), fullPath);

		public string Scheme { get { var i = _text.IndexOf(':'); return i > 0 ? _text.Substring(0, i) : null; } }
		public string SchemeSpecificPart { get { var i = _text.IndexOf(':'); return i > 0 ? _text.Substring(i + 1) : _text; } }
		public string Path => LocalPath ?? (System.Uri.TryCreate(_text, UriKind.Absolute, out var u) ? u.AbsolutePath : null);

		public override string ToString() => _text;
		public override bool Equals(object obj) => obj is Uri u && u._text == _text;
		public override int GetHashCode() => _text.GetHashCode();
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			/// <summary>
			/// GetInt below gives 3 for this name and 0 for any other name; Android reads the
			/// stored setting and throws SettingNotFoundException when a name has no value.
			/// </summary>
			public const string LocationMode = "location_mode";

			/// <summary>Location is on (high accuracy, 3).</summary>
			public static int GetInt(Android.Content.ContentResolver resolver, string name) => name == LocationMode ? 3 : 0;
		}
	}
}

namespace Android.Locations
{
	public class LocationManager : Java.Lang.Object
	{
		internal static readonly LocationManager Instance = new LocationManager();

		/// <summary>
		/// Always true here, whatever the host's state; Android reports whether the user has
		/// location turned on.
		/// </summary>
		public bool IsLocationEnabled => true;
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
		}
	}
}
