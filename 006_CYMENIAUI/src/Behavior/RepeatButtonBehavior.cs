using System;
using System.Windows.Input;
using MR.Gestures;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Behavior
{
	/// <summary>
	/// Repeats a command while the Repeat(Gesture)Button is pressed
	/// </summary>
	internal class RepeatButtonBehavior : Xamarin.Forms.Behavior<MR.Gestures.Button>
	{
		#region Bindable properties

		/// <summary>
		/// The command params to pass to the command (can also be bound to)
		/// </summary>
		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RepeatButtonBehavior), null,
				BindingMode.OneWay);

		/// <summary>
		/// Gets or sets the command parameter to use to execute the command with.
		/// </summary>
		/// <value>The command parameter.</value>
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		/// <summary>
		/// The command to execute (can also be bound to)
		/// </summary>
		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RepeatButtonBehavior), null,
				BindingMode.OneWay);

		/// <summary>
		/// Gets or sets the command
		/// </summary>
		/// <value>The command.</value>
		public ICommand Command
		{
			get { return (ICommand) GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// The interval in which the command is fired
		/// </summary>
		public static readonly BindableProperty IntervalProperty =
			BindableProperty.Create("IntervalProperty", typeof(int), typeof(RepeatButtonBehavior), 100, BindingMode.OneWay);

		/// <summary>
		/// The interval in which the command is fired
		/// </summary>
		/// <value>The interval.</value>
		public int Interval
		{
			// Milliseconds between repeats, 100 by default. It is read when a press starts, so a
			// change applies from the next press.
			get { return (int) GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		#endregion


		/// <summary>
		/// True once the action has fired during the current press. It decides whether release
		/// still fires a single click.
		/// </summary>
		private bool executedOnce;
		private readonly object _lockObject = new object();
		private CYMENIA.Util.DeviceTimer _timer;
		/// <summary>
		/// Read by the timer callback, which marshals its work to the main thread and so may run on
		/// another thread.
		/// </summary>
		private volatile bool _isReleased = true;
		/// <summary>
		/// Gets the associated button.
		/// </summary>
		/// <value>The associated button.</value>
		public Xamarin.Forms.Button AssociatedButton { get; private set; }

		public event EventHandler ClickedOrHeldDown;
		

    #region OnAttachedTo/OnDetachingFrom

    /// <summary>
    /// Called when the behavior is attached.
    /// </summary>
    /// <param name="button">The button.</param>
    protected override void OnAttachedTo(MR.Gestures.Button button)
		{
			base.OnAttachedTo(button);
			button.Down += Button_Pressed;
			button.Up += Button_Released;
			this.AssociatedButton = button;
			button.BindingContextChanged += OnBindingContextChanged;
		}

		/// <summary>
		/// Called when the behavior is detaching.
		/// </summary>
		/// <param name="button">The button.</param>
		protected override void OnDetachingFrom(MR.Gestures.Button button)
		{
			base.OnDetachingFrom(button);
			button.Down -= Button_Pressed;
			button.Up -= Button_Released;

			button.BindingContextChanged -= OnBindingContextChanged;
			this.AssociatedButton = null;
		}

		/// <summary>
		/// Called when [binding context changed].
		/// </summary>
		private void OnBindingContextChanged(object sender, EventArgs e)
		{
			// Behaviors do not inherit the binding context, so it is copied from the button for
			// Command and CommandParameter bindings to resolve.
			base.OnBindingContextChanged();
			BindingContext = AssociatedButton.BindingContext;
		}

		#endregion

		#region Timing and executing actions

		private void DeInitializeTimer()
		{
			lock (_lockObject)
			{
				if (_timer == null)
					return;

				_timer.Dispose();
				_timer = null;
				// Reset so the next press starts without a repeat recorded.
				executedOnce = false;
			}
		}

		private void InitializeTimer()
		{
			lock (_lockObject)
			{
				_timer = new CYMENIA.Util.DeviceTimer("repeat button timer", TimeSpan.FromMilliseconds(Interval), Timer_Elapsed);
			}

		}

		#endregion

		#region Event handler

		private void Button_Pressed(object sender, EventArgs e)
		{
			_isReleased = false;
			DeInitializeTimer();
			InitializeTimer();
		}

		private void Button_Released(object sender, EventArgs e)
		{
			_isReleased = true;
			
			// Released before the first tick, so the action fires once as a click. The running
			// timer then sees the release on its next tick and disposes itself.
			if (!executedOnce)
			{
				OnFireRepeatAction();
			}
			else
			{
				DeInitializeTimer();
			}

			((IButtonController)AssociatedButton).SendReleased();
		}

		#region Methods

		/// <summary>
		/// Invoked whenever the action to repeat is executed
		/// </summary>
		protected virtual void OnFireRepeatAction()
		{
			// Marks the press, so release does not add an extra click after repeats have run.
			executedOnce = true;
            ClickedOrHeldDown?.Invoke(this, EventArgs.Empty);

            if (Command != null && Command.CanExecute(CommandParameter))
            {
	            Command.Execute(CommandParameter);
            }
		}


		#endregion

		/// <summary>
		/// Once released, the timer is disposed and false is returned. While held, each tick queues
		/// one action. With the default 100 ms, a hold of about 350 ms queues three.
		/// </summary>
		private bool Timer_Elapsed()
		{
			if (_isReleased)
			{
				DeInitializeTimer();
				return false;
			}

			// The event and command may touch the UI, so they run on the main thread.
			Device.BeginInvokeOnMainThread(OnFireRepeatAction);
			return true;
		}

		#endregion

	}
}
