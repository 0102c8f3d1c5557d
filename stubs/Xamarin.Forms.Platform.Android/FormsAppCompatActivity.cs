// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity, which hosts the Xamarin.Forms Application and shows its alerts as Android dialogs.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
	{
		Application _application;
		HeadlessPlatform _platform;
		bool _started;
		bool _sleeping;

		/// <summary>
		/// Only stored, where Xamarin.Forms inflates these layout resources for its toolbar and tab
		/// bar.
		/// </summary>
		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		/// <summary>
		/// Makes app the current Application and hooks its alerts, action sheets and prompts to
		/// dialogs (DialogQueue). Start/Sleep/Resume follow this activity's OnStart/OnStop.
		/// </summary>
		protected void LoadApplication(Application application)
		{
			if (application == null) throw new ArgumentNullException(nameof(application));
			if (_application != null) Unsubscribe();
			_application = application;
			if (Application.Current != application) Application.Current = application;
			_platform = new HeadlessPlatform(application);

			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => ShowAlert(args));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => ShowActionSheet(args));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => ShowPrompt(args));

			if (_started && !_sleeping) _application.SendStart();
			if (_resumed) _platform.SetShown(true);
		}

		bool _resumed;

		protected override void OnResume()
		{
			base.OnResume();
			_resumed = true;
			_platform?.SetShown(true);
		}

		protected override void OnPause()
		{
			base.OnPause();
			_resumed = false;
			_platform?.SetShown(false);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (_application == null) { _started = true; return; }
			if (!_started)
			{
				_started = true;
				_application.SendStart();
			}
			else if (_sleeping)
			{
				_sleeping = false;
				_application.SendResume();
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			if (_application != null && _started && !_sleeping)
			{
				_sleeping = true;
				_application.SendSleep();
			}
		}

		protected override void OnDestroy()
		{
			Unsubscribe();
			base.OnDestroy();
		}

		void Unsubscribe()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
		}

		void ShowAlert(AlertArguments args)
		{
			var builder = new AlertDialog.Builder(this).SetTitle(args.Title).SetMessage(args.Message);
			if (args.Accept != null) builder.SetPositiveButton(args.Accept, (s, e) => args.Result.TrySetResult(true));
			if (args.Cancel != null) builder.SetNegativeButton(args.Cancel, (s, e) => args.Result.TrySetResult(false));
			builder.SetOnCancelListener(new Listener(() => args.Result.TrySetResult(false)));
			builder.Show();
		}

		void ShowActionSheet(ActionSheetArguments args)
		{
			var items = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToArray();
			var builder = new AlertDialog.Builder(this).SetTitle(args.Title);
			builder.SetItems(items, new Listener(which => args.Result.TrySetResult(items[which])));
			if (args.Cancel != null) builder.SetNegativeButton(args.Cancel, (s, e) => args.Result.TrySetResult(args.Cancel));
			if (args.Destruction != null) builder.SetPositiveButton(args.Destruction, (s, e) => args.Result.TrySetResult(args.Destruction));
			builder.SetOnCancelListener(new Listener(() => args.Result.TrySetResult(args.Cancel)));
			builder.Show();
		}

		void ShowPrompt(PromptArguments args)
		{
			// Ignores the prompt's MaxLength and Keyboard settings, which Xamarin.Forms on Android
			// applies to the text field.
			var input = new global::Android.Widget.EditText(this) { Text = args.InitialValue ?? "", Hint = args.Placeholder };
			var builder = new AlertDialog.Builder(this).SetTitle(args.Title).SetMessage(args.Message).SetView(input);
			builder.SetPositiveButton(args.Accept ?? "OK", (s, e) => args.Result.TrySetResult(input.Text));
			builder.SetNegativeButton(args.Cancel ?? "Cancel", (s, e) => args.Result.TrySetResult(null));
			builder.SetOnCancelListener(new Listener(() => args.Result.TrySetResult(null)));
			builder.Show();
		}

		sealed class Listener : Java.Lang.Object, IDialogInterfaceOnClickListener, IDialogInterfaceOnCancelListener
		{
			readonly Action<int> _click;
			readonly Action _cancel;

			public Listener(Action<int> click) { _click = click; }
			public Listener(Action cancel) { _cancel = cancel; }

			public void OnClick(IDialogInterface dialog, int which) => _click?.Invoke(which);
			public void OnCancel(IDialogInterface dialog) => _cancel?.Invoke();
		}
	}
}
