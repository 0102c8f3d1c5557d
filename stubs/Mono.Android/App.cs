// Stand-in for Mono.Android: Android.App (Application, Activity, attributes, Instrumentation).
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPathPrefix { get; set; }
	}

	public class Application : Context
	{
		/// <summary>
		/// Application.Context stays null until an Application is constructed and then follows the
		/// most recently constructed one, whereas on Android the system sets up the single
		/// application context before app code runs.
		/// </summary>
		public Application() { Context = this; }

		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = this; }

		/// <summary>The process-wide application context (the last Application created).</summary>
		public static Context Context { get; private set; }

		public override Context ApplicationContext => this;

		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		readonly Android.Widget.FrameLayout _content;

		public Activity()
		{
			_content = new Android.Widget.FrameLayout(this) { Id = Android.Resource.Id.Content };
			Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
		}

		public Intent Intent { get; set; }

		/// <summary>First activity of its task (the host starts one).</summary>
		public bool IsTaskRoot { get; internal set; } = true;

		public bool IsFinishing { get; private set; }

		/// <summary>
		/// Finish only raises IsFinishing in this stub; on Android it also leads the system to
		/// pause, stop and destroy the activity.
		/// </summary>
		public virtual void Finish() { IsFinishing = true; }

		public Android.Views.View FindViewById(int id) => id == _content.Id ? _content : _content.FindViewById(id);

		/// <summary>
		/// Opens an Allow/Deny dialog in DialogQueue for each permission not yet granted, one after
		/// the other (back counts as Deny), then calls OnRequestPermissionsResult on the main thread.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = new Permission[permissions.Length];
			void Ask(int index)
			{
				while (index < permissions.Length && PermissionGrants.IsGranted(permissions[index])) results[index++] = Permission.Granted;
				if (index == permissions.Length)
				{
					OnRequestPermissionsResult(requestCode, permissions, results);
					return;
				}
				var answered = false;
				void Answer(Permission result)
				{
					if (answered) return;
					answered = true;
					results[index] = result;
					PermissionGrants.Record(permissions[index], result);
					Looper.MainLooper.Post(() => Ask(index + 1));
				}
				var label = (Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)) as ActivityAttribute)?.Label ?? PackageName;
				new AlertDialog.Builder(this)
					.SetTitle("Permission request")
					.SetMessage("Allow " + label + " to use " + permissions[index] + "?")
					.SetPositiveButton("Allow", (s, e) => Answer(Permission.Granted))
					.SetNegativeButton("Deny", (s, e) => Answer(Permission.Denied))
					.SetOnCancelListener(new CancelListener(() => Answer(Permission.Denied)))
					.Show();
			}
			Looper.MainLooper.Post(() => Ask(0));
		}

		sealed class CancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
		{
			readonly Action _onCancel;
			public CancelListener(Action onCancel) { _onCancel = onCancel; }
			public void OnCancel(IDialogInterface dialog) => _onCancel();
		}

		public bool ShouldShowRequestPermissionRationale(string permission) => PermissionGrants.WasDenied(permission);

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

		/// <summary>
		/// The lifecycle bases are empty here, so an override that skips the base call goes
		/// unnoticed, whereas Android throws SuperNotCalledException for that.
		/// </summary>
		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnRestart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnNewIntent(Intent intent) { }
	}

	/// <summary>
	/// Seam for the host program: drives an application and activity through their lifecycle as
	/// Android would (call these on the main thread).
	/// </summary>
	public class Instrumentation
	{
		public void CallApplicationOnCreate(Application app) => app.OnCreate();
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
		public void CallActivityOnStart(Activity activity) => activity.OnStart();
		public void CallActivityOnRestart(Activity activity) => activity.OnRestart();
		public void CallActivityOnResume(Activity activity) => activity.OnResume();
		public void CallActivityOnPause(Activity activity) => activity.OnPause();
		public void CallActivityOnStop(Activity activity) => activity.OnStop();
		public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();
	}
}
