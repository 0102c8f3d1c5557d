// Stand-in for the Android host and the renderers' input side: starts the app as Android would, pumps its UI thread and carries out text-screen commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
	/// <summary>
	/// One run of the app. The session owns the UI ("main") thread: Start creates the Application
	/// and the Activity on it and runs their lifecycle (Application.OnCreate, Activity
	/// OnCreate/OnStart/OnResume); each Execute carries out one command there, lets the UI thread
	/// run until it is quiet, and renders the screen. The UI thread runs only inside these calls
	/// (use "wait SECONDS" to let time pass). Start, Execute and Stop may be called from any thread.
	/// </summary>
	public sealed class HostSession
	{
		public const string Help =
@"Commands (one a line; N is a number from the last screen):
  tap N          tap a button, toolbar item, radio button, or a tappable element (its tap
                 gesture, else the nearest tappable parent, else the list row it sits in)
  type N TEXT    type into an entry/editor/search bar/entry cell (then Completed, as on
                 'done'); on a slider, stepper or number: set the value
  pick N ITEM    choose ITEM in a picker (by its text); date yyyy-MM-dd; time HH:mm
  toggle N       flip a switch, checkbox or switch cell
  tab N          select tab N (1 = first), or the tab titled N
  item N         tap list row N (ListView item tapped, CollectionView selection, TableView cell)
  swipe N left|right  swipe on element N (to the nearest parent that takes swipes, e.g. the
                 record tab's pages: left = next page)
  answer TEXT    press the button or list item TEXT of the open dialog. A dialog with an input
                 field: if TEXT is none of its buttons, TEXT is typed into the field and the
                 first button (OK, Sign in, ...) is pressed.
  back           the hardware back button (cancels an open dialog first)
  wait SECONDS   let the app run (timers, devices, network) for that long
  sleep          leave the app (home button: the activity is paused and stopped)
  resume         come back to the app (the activity is restarted, started and resumed)
  show           draw the screen again
  quit           stop the app (pause, stop, destroy) and exit
While a dialog is open, only answer, back, wait, show, sleep, resume and quit reach the app.
Blank lines and lines starting with # only draw the screen again.";

		static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(200);
		static readonly TimeSpan SettleLimit = TimeSpan.FromSeconds(2);

		readonly Func<Android.App.Application> _createApplication;
		readonly Func<Activity> _createActivity;
		readonly Instrumentation _instrumentation = new Instrumentation();
		readonly BlockingCollection<Action> _requests = new BlockingCollection<Action>();
		readonly TextScreen _screen = new TextScreen();
		readonly List<string> _notes = new List<string>();
		readonly List<string> _errors = new List<string>();
		Thread _thread;
		Activity _activity;
		Action<string> _previousPrint;
		bool _created, _started, _resumed, _stopped;

		/// <param name="createApplication">Makes the app's Android Application (as Android does from the manifest).</param>
		/// <param name="createActivity">Makes the launcher Activity.</param>
		public HostSession(Func<Android.App.Application> createApplication, Func<Activity> createActivity)
		{
			_createApplication = createApplication ?? throw new ArgumentNullException(nameof(createApplication));
			_createActivity = createActivity ?? throw new ArgumentNullException(nameof(createActivity));
		}

		/// <summary>The screen as last rendered.</summary>
		public string Screen { get; private set; } = "";

		/// <summary>Starts the app and renders the first screen. Throws what the app's start-up throws.</summary>
		public void Start()
		{
			if (_thread != null) throw new InvalidOperationException("The session was started already.");
			_thread = new Thread(() => { foreach (var request in _requests.GetConsumingEnumerable()) request(); }) { Name = "main", IsBackground = true };
			_thread.Start();
			try
			{
				OnMain(() => {
					Looper.PrepareMainLooper();
					Looper.UnhandledException += OnUnhandledException;
					_previousPrint = HostEnvironment.Print;
					HostEnvironment.Print = Note;
					var application = _createApplication();
					_instrumentation.CallApplicationOnCreate(application);
					_activity = _createActivity();
					_instrumentation.CallActivityOnCreate(_activity, null);
					_created = true;
					_instrumentation.CallActivityOnStart(_activity);
					_started = true;
					_instrumentation.CallActivityOnResume(_activity);
					_resumed = true;
					Settle();
					Render();
				});
			}
			catch
			{
				try { Stop(); } catch (Exception ex) { Console.Error.WriteLine("[host] stop after a failed start: " + ex); }
				throw;
			}
		}

		/// <summary>Carries out one command line and returns the new screen (problems are "! ..." lines at its end).</summary>
		public string Execute(string command)
		{
			if (_thread == null) throw new InvalidOperationException("Start the session first.");
			if (_stopped) return Screen;
			if (command?.Trim().ToLowerInvariant() == "quit")
			{
				Stop();
				return Screen;
			}
			OnMain(() => {
				try
				{
					var problem = Run(command ?? "");
					if (problem != null) Error(problem);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("[host] " + command + ": " + ex);
					Error(ex.GetType().Name + ": " + ex.Message);
				}
				Settle();
				Render();
			});
			return Screen;
		}

		/// <summary>Pauses, stops and destroys the activity as Android does when the app closes, and ends the UI thread.</summary>
		public void Stop()
		{
			if (_thread == null || _stopped) return;
			_stopped = true;
			try
			{
				OnMain(() => {
					try
					{
						if (_resumed) _instrumentation.CallActivityOnPause(_activity);
						if (_started) _instrumentation.CallActivityOnStop(_activity);
						if (_created) _instrumentation.CallActivityOnDestroy(_activity);
						Looper.MainLooper.RunPending();
					}
					finally
					{
						Looper.UnhandledException -= OnUnhandledException;
						if (_previousPrint != null) HostEnvironment.Print = _previousPrint;
						Screen = "(stopped)";
					}
				});
			}
			finally
			{
				_requests.CompleteAdding();
				_thread.Join();
			}
		}

		void OnMain(Action action)
		{
			ExceptionDispatchInfo error = null;
			using var done = new ManualResetEventSlim();
			_requests.Add(() => {
				try { action(); }
				catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
				finally { done.Set(); }
			});
			done.Wait();
			error?.Throw();
		}

		/// <summary>Runs the UI thread until nothing is due for a moment (at most SettleLimit).</summary>
		static void Settle()
		{
			var looper = Looper.MainLooper;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			looper.RunPending();
			// Unlike a device, whose main looper runs all the time, the UI thread here stops once
			// nothing is due for 200 ms or after 2 seconds. A timer due later fires only during a
			// later command or a wait.
			while (clock.Elapsed < SettleLimit && looper.RunOnce(Quiet)) { }
		}

		void Render()
		{
			string[] notes, errors;
			lock (_notes)
			{
				notes = _notes.ToArray();
				errors = _errors.ToArray();
				_notes.Clear();
				_errors.Clear();
			}
			Screen = _screen.Render(Application.Current, notes, errors) +
				(Looper.MainLooper.IsQuitting ? "\n(the app has quit)" : "");
		}

		void Note(string line) { lock (_notes) _notes.Add(line); }

		void Error(string line) { lock (_notes) _errors.Add(line); }

		void OnUnhandledException(Exception ex)
		{
			Console.Error.WriteLine("[main thread] unhandled exception: " + ex);
			Error("unhandled exception on the main thread: " + ex.GetType().Name + ": " + ex.Message);
		}

		/// <summary>Carries out one command; returns a problem to show, or null.</summary>
		string Run(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return null;
			var space = line.IndexOf(' ');
			var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			var dialog = DialogQueue.Top;

			switch (verb)
			{
				case "show":
					return null;
				case "wait":
					if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0) return "usage: wait SECONDS";
					Looper.MainLooper.RunFor(TimeSpan.FromSeconds(seconds));
					return null;
				case "back":
					return Back(dialog);
				case "answer":
					return Answer(dialog, rest);
				case "sleep":
					if (!_started) return "the app is in the background already";
					if (_resumed) _instrumentation.CallActivityOnPause(_activity);
					// Android also calls onSaveInstanceState when the user leaves with the home
					// button; this command only pauses and stops the activity.
					_instrumentation.CallActivityOnStop(_activity);
					_resumed = _started = false;
					return null;
				case "resume":
					if (_started) return "the app is in the foreground already";
					_instrumentation.CallActivityOnRestart(_activity);
					_instrumentation.CallActivityOnStart(_activity);
					_instrumentation.CallActivityOnResume(_activity);
					_started = _resumed = true;
					return null;
				case "swipe":
				case "tab":
				case "tap":
				case "type":
				case "pick":
				case "toggle":
				case "item":
					if (dialog != null) return "a dialog is open: answer it (or back)";
					if (!_started) return "the app is in the background: resume it first";
					break;
				default:
					return "unknown command '" + verb + "' (see --help)";
			}

			if (verb == "tab") return Tab(rest);
			space = rest.IndexOf(' ');
			var numberText = space < 0 ? rest : rest.Substring(0, space);
			var argument = space < 0 ? null : rest.Substring(space + 1);
			if (!int.TryParse(numberText, NumberStyles.None, CultureInfo.InvariantCulture, out var number)) return "usage: " + verb + " N" + (verb == "type" ? " TEXT" : verb == "pick" ? " ITEM" : "");
			var target = _screen.Target(number);
			if (target == null) return "no element " + number + " on this screen";
			if (target is VisualElement visual && !visual.IsEnabled || target is Cell cell && !cell.IsEnabled ||
				target is MenuItem menu && !menu.IsEnabled) return "element " + number + " is disabled";

			switch (verb)
			{
				case "tap": return Tap(target, number);
				case "type": return argument == null && !(target is InputView) ? "usage: type N TEXT" : Type(target, number, argument ?? "");
				case "pick": return argument == null ? "usage: pick N ITEM" : Pick(target, number, argument);
				case "toggle": return Toggle(target, number);
				case "swipe": return Swipe(target, number, argument?.Trim().ToLowerInvariant());
				default: return Item(target, number);
			}
		}

		string Back(AlertDialog dialog)
		{
			if (dialog != null)
			{
				if (!dialog.IsCancelable) return "this dialog cannot be cancelled: answer it";
				dialog.Cancel();
				return null;
			}
			if (_screen.Flyout is FlyoutPage flyout && flyout.IsPresented)
			{
				// The drawer closes first, as Android's drawer layout does.
				flyout.IsPresented = false;
				return null;
			}
			var top = _screen.Top;
			if (top == null) return "no page";
			// As the Android platform does: the top page (modal or main) handles it; a NavigationPage pops.
			return top.SendBackButtonPressed() ? null : "back: nothing to go back to (Android would put the app in the background)";
		}

		static string Answer(AlertDialog dialog, string text)
		{
			if (dialog == null) return "no dialog is open";
			if (dialog.Press(text)) return null;
			if (dialog.InputText != null && dialog.Buttons.Count > 0)
			{
				dialog.InputText = text;
				dialog.Press(dialog.Buttons[0]);
				return null;
			}
			return "the dialog has no button or item \"" + text + "\"";
		}

		string Tab(string which)
		{
			var tabs = _screen.Tabs;
			if (tabs == null) return "no tabs on this screen";
			var children = tabs.Children;
			var page = int.TryParse(which, NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n >= 1 && n <= children.Count
				? children[n - 1]
				: children.FirstOrDefault(p => string.Equals(p.Title, which, StringComparison.OrdinalIgnoreCase));
			if (page == null) return "no tab " + which;
			tabs.CurrentPage = page;
			return null;
		}

		string Tap(object target, int number)
		{
			switch (target)
			{
				case Button button:
					button.SendPressed();
					button.SendClicked();
					button.SendReleased();
					return null;
				case ImageButton imageButton:
					imageButton.SendPressed();
					imageButton.SendClicked();
					imageButton.SendReleased();
					return null;
				case ToolbarItem item:
					((IMenuItemController)item).Activate();
					return null;
				case FlyoutToggle toggle:
					toggle.Page.IsPresented = !toggle.Page.IsPresented;
					return null;
				case RadioButton radio:
					Set(radio, RadioButton.IsCheckedProperty, true);
					return null;
				case Switch _:
				case CheckBox _:
				case SwitchCell _:
					return Toggle(target, number);
				case ListRow _:
				case ItemRow _:
				case TableRow _:
					return Item(target, number);
			}
			// A touch goes to the element's tap gesture, else to the nearest parent with one inside its list row, else to the row.
			for (var element = target as Element; element != null && !(element is Page); element = element.Parent)
			{
				if (element is View view && view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer))
				{
					if (!view.IsEnabled) return "element " + number + " is disabled";
					foreach (var gesture in view.GestureRecognizers.ToList())
					{
						if (gesture is TapGestureRecognizer tap) tap.SendTapped(view);
						else if (gesture is ClickGestureRecognizer click) click.SendClicked(view, ButtonsMask.Primary);
					}
					return null;
				}
				var row = _screen.RowOf(element);
				if (row != null && _screen.RowOf(element.Parent) != row) return Item(row, number);
			}
			return "element " + number + " does not respond to a tap";
		}

		static string Swipe(object target, int number, string direction)
		{
			if (direction != "left" && direction != "right") return "usage: swipe N left|right";
			// As the gesture renderers do: the swipe goes to the element, else to the nearest parent that takes swipes.
			var start = target switch { ListRow row => row.List, ItemRow row => row.View, TableRow row => row.Table, _ => target as Element };
			for (var element = start; element != null && !(element is Page); element = element.Parent)
			{
				if (element is MR.Gestures.StackLayout layout)
				{
					layout.RaiseSwiped(new MR.Gestures.SwipeEventArgs(direction == "left" ? MR.Gestures.Direction.Left : MR.Gestures.Direction.Right));
					return null;
				}
				var swipes = element is View view ? view.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList() : new List<SwipeGestureRecognizer>();
				if (swipes.Count > 0)
				{
					foreach (var swipe in swipes) swipe.SendSwiped((View)element, direction == "left" ? SwipeDirection.Left : SwipeDirection.Right);
					return null;
				}
			}
			return "element " + number + " does not respond to a swipe";
		}

		static string Type(object target, int number, string text)
		{
			switch (target)
			{
				case InputView input:
					if (input.IsReadOnly) return "element " + number + " is read-only";
					if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
					// As the keyboard does: focus, the text, then 'done' (Completed / search) and focus leaves.
					Set(input, VisualElement.IsFocusedPropertyKey, true);
					// The whole text is set in one step, so TextChanged is raised once; on a
					// device the keyboard changes Text with each edit it makes.
					Set(input, InputView.TextProperty, text);
					if (input is Entry entry) entry.SendCompleted();
					else if (input is SearchBar search) search.OnSearchButtonPressed();
					Set(input, VisualElement.IsFocusedPropertyKey, false);
					if (input is Editor editor) editor.SendCompleted();
					return null;
				case EntryCell cell:
					Set(cell, EntryCell.TextProperty, text);
					cell.SendCompleted();
					return null;
			}
			var valueProperty = target.GetType().GetProperty("Value");
			if (target is View && valueProperty?.PropertyType == typeof(double) && valueProperty.CanWrite)
			{
				if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return "not a number: " + text;
				valueProperty.SetValue(target, value);
				return null;
			}
			return "element " + number + " takes no text";
		}

		static string Pick(object target, int number, string text)
		{
			switch (target)
			{
				case Picker picker:
					var items = picker.Items;
					var index = items.IndexOf(text);
					if (index < 0) index = items.ToList().FindIndex(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
					if (index < 0) return "picker " + number + " has no item \"" + text + "\"";
					// As the picker dialog does: focused while open, the choice, then unfocused.
					Set(picker, VisualElement.IsFocusedPropertyKey, true);
					Set(picker, Picker.SelectedIndexProperty, index);
					Set(picker, VisualElement.IsFocusedPropertyKey, false);
					return null;
				case DatePicker datePicker:
					if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
						!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) return "not a date: " + text;
					if (date.Date < datePicker.MinimumDate.Date || date.Date > datePicker.MaximumDate.Date) return "date out of range";
					Set(datePicker, VisualElement.IsFocusedPropertyKey, true);
					Set(datePicker, DatePicker.DateProperty, date.Date);
					Set(datePicker, VisualElement.IsFocusedPropertyKey, false);
					return null;
				case TimePicker timePicker:
					if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time) || time < TimeSpan.Zero || time >= TimeSpan.FromDays(1)) return "not a time of day: " + text;
					Set(timePicker, VisualElement.IsFocusedPropertyKey, true);
					Set(timePicker, TimePicker.TimeProperty, time);
					Set(timePicker, VisualElement.IsFocusedPropertyKey, false);
					return null;
			}
			return "element " + number + " is no picker";
		}

		static string Toggle(object target, int number)
		{
			switch (target)
			{
				case Switch sw: Set(sw, Switch.IsToggledProperty, !sw.IsToggled); return null;
				case CheckBox check: Set(check, CheckBox.IsCheckedProperty, !check.IsChecked); return null;
				case SwitchCell cell: Set(cell, SwitchCell.OnProperty, !cell.On); return null;
				case RadioButton radio: Set(radio, RadioButton.IsCheckedProperty, true); return null;
			}
			return "element " + number + " is no switch";
		}

		string Item(object target, int number)
		{
			switch (target)
			{
				case ListRow row:
					if (row.Cell != null && !row.Cell.IsEnabled) return "row " + number + " is disabled";
					// As the ListView renderer does on a row click: selection, the cell's Tapped, ItemTapped.
					row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
					return null;
				case TableRow row:
					((ITableViewController)row.Table).Model.RowSelected(row.Section, row.Row);
					return null;
				case ItemRow row:
					if (!(row.View is SelectableItemsView selectable) || selectable.SelectionMode == SelectionMode.None)
						return "this list does not select rows; tap an element in the row";
					if (selectable.SelectionMode == SelectionMode.Single) Set(selectable, SelectableItemsView.SelectedItemProperty, row.Item);
					else
					{
						var selected = selectable.SelectedItems?.ToList() ?? new List<object>();
						if (!selected.Remove(row.Item)) selected.Add(row.Item);
						selectable.UpdateSelectedItems(selected);
					}
					return null;
			}
			var owner = target is Element element ? _screen.RowOf(element) : null;
			return owner != null ? Item(owner, number) : "element " + number + " is no list row";
		}

		static void Set(Element target, BindableProperty property, object value) =>
			((IElementController)target).SetValueFromRenderer(property, value);

		static void Set(Element target, BindablePropertyKey property, object value) =>
			((IElementController)target).SetValueFromRenderer(property, value);
	}
}
