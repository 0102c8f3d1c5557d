// Stand-in for Mono.Android: Android.App.AlertDialog; open dialogs wait in DialogQueue for the host to answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
	/// <summary>
	/// Seam for the host program: the dialogs now open, oldest first. Nothing blocks; the host
	/// shows them and answers one with AlertDialog.Press / Cancel.
	/// </summary>
	public static class DialogQueue
	{
		static readonly List<AlertDialog> s_open = new List<AlertDialog>();

		public static event Action Changed;

		public static IReadOnlyList<AlertDialog> Open { get { lock (s_open) return s_open.ToList(); } }

		/// <summary>The newest open dialog (the one on top), or null.</summary>
		public static AlertDialog Top { get { lock (s_open) return s_open.LastOrDefault(); } }

		internal static void Add(AlertDialog dialog)
		{
			lock (s_open) { if (s_open.Contains(dialog)) return; s_open.Add(dialog); }
			Changed?.Invoke();
		}

		internal static void Remove(AlertDialog dialog)
		{
			bool removed;
			lock (s_open) removed = s_open.Remove(dialog);
			if (removed) Changed?.Invoke();
		}
	}

	public class AlertDialog : Java.Lang.Object, IDialogInterface
	{
		internal readonly List<(string caption, int which, EventHandler<DialogClickEventArgs> handler)> _buttons = new();
		internal string[] _items;
		internal IDialogInterfaceOnClickListener _itemListener;
		internal IDialogInterfaceOnDismissListener _dismissListener;
		internal IDialogInterfaceOnCancelListener _cancelListener;
		internal bool _cancelable = true;

		internal AlertDialog() { }

		public string Title { get; private set; }
		public string Message { get; private set; }
		public Android.Views.View View { get; internal set; }
		public bool IsShowing { get; private set; }
		public bool IsCancelable => _cancelable;

		/// <summary>List items (SetItems), in order.</summary>
		public IReadOnlyList<string> Items => _items ?? Array.Empty<string>();

		/// <summary>Button captions: positive, negative, neutral (those set).</summary>
		public IReadOnlyList<string> Buttons => _buttons.OrderBy(b => -b.which).Select(b => b.caption).ToList();

		/// <summary>Text of the dialog's input field (SetView with an EditText), or null.</summary>
		public string InputText
		{
			get => (View as Android.Widget.TextView)?.Text;
			set { if (View is Android.Widget.TextView t) t.Text = value; }
		}

		public void SetTitle(string title) => Title = title;
		public void SetMessage(string message) => Message = message;

		public void Show()
		{
			IsShowing = true;
			DialogQueue.Add(this);
		}

		public void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			DialogQueue.Remove(this);
			_dismissListener?.OnDismiss(this);
		}

		public void Cancel()
		{
			if (!IsShowing) return;
			_cancelListener?.OnCancel(this);
			Dismiss();
		}

		/// <summary>
		/// Presses the button or list item with this caption (exact, then case-insensitive), as a
		/// touch would: its listener runs, then the dialog is dismissed. False when none matches.
		/// </summary>
		public bool Press(string caption)
		{
			foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
			{
				var index = Array.FindIndex(_items ?? Array.Empty<string>(), i => string.Equals(i, caption, comparison));
				if (index >= 0)
				{
					_itemListener?.OnClick(this, index);
					Dismiss();
					return true;
				}
				foreach (var b in _buttons)
				{
					if (string.Equals(b.caption, caption, comparison))
					{
						b.handler?.Invoke(this, new DialogClickEventArgs(b.which));
						Dismiss();
						return true;
					}
				}
			}
			return false;
		}

		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;
		public const int ButtonNeutral = -3;

		public class Builder
		{
			readonly Context _context;
			readonly AlertDialog _dialog = new AlertDialog();
			string _title, _message;

			public Builder(Context context) { _context = context; }

			public Context Context => _context;

			public Builder SetTitle(string title) { _title = title; return this; }
			public Builder SetMessage(string message) { _message = message; return this; }
			public Builder SetView(Android.Views.View view) { _dialog.View = view; return this; }
			public Builder SetCancelable(bool cancelable) { _dialog._cancelable = cancelable; return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, ButtonPositive, handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, ButtonNegative, handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, ButtonNeutral, handler);

			Builder SetButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog._buttons.RemoveAll(b => b.which == which);
				_dialog._buttons.Add((text, which, handler));
				return this;
			}

			public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener)
			{
				_dialog._items = items;
				_dialog._itemListener = listener;
				return this;
			}

			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { _dialog._dismissListener = listener; return this; }
			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { _dialog._cancelListener = listener; return this; }

			public AlertDialog Create()
			{
				_dialog.SetTitle(_title);
				_dialog.SetMessage(_message);
				return _dialog;
			}

			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}
}
