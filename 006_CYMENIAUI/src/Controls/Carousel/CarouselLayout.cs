/*
 * Shows one CarouselLayoutView child at a time and changes pages on horizontal swipes or pans. It
 * also keeps an optional CarouselIndicator in step. Setting SelectedIndex drives everything: its
 * handler hides the other visible children, shows the chosen one, updates the indicator and sets
 * SelectedView. The SelectedView handler then publishes that view's toolbar items and raises
 * SelectedViewChanged and its command. Other controls can use a static time window, shared by
 * every instance, to stop carousel gestures while they drag something.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using MR.Gestures;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace CYMENIA.UI.Controls.Carousel
{
	public class CarouselLayout : MR.Gestures.StackLayout
	{
		/// <summary>
		/// This is shared across all carousels, and pans or horizontal swipes that arrive before
		/// this moment are ignored. DateTime.MinValue means gestures are never suppressed.
		/// </summary>
		private static DateTime s_ignoreSwipeGestureUntil = DateTime.MinValue;

		/// <summary>
		/// An indicator that is assigned here gets the current child count and selection at once,
		/// so it starts in step.
		/// </summary>
		public static BindableProperty IndicatorProperty = BindablePropertyHelper.Create<CarouselLayout, CarouselIndicator>(nameof(Indicator),
				defaultBindingMode: BindingMode.Default,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					newValue.Count = bindable.Children.Count;
					newValue.SelectedIndex = bindable.SelectedIndex;
				});

		public static BindableProperty SelectedIndexProperty = BindablePropertyHelper.Create<CarouselLayout, int>(nameof(SelectedIndex), 0,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					// The value has already been stored when this runs. An out-of-range index
					// leaves visibility and SelectedView unchanged; with 4 children, only 0 to 3
					// are acted on.
					if (newValue > bindable.Children.Count - 1 || newValue < 0)
						return;

					// Every child is cast to CarouselLayoutView. The hide pass runs before the
					// show pass, so the old view's Hiding and Hidden commands fire before the new
					// view's Showing and Shown commands.
					for (var i = 0; i < bindable.Children.Count; ++i)
					{
						CarouselLayoutView layoutView = (CarouselLayoutView)bindable.Children[i];

						if (i != newValue && layoutView.IsVisible)
						{
							layoutView.HidingCommand?.TryExecute();
							layoutView.IsVisible = false;
							layoutView.HiddenCommand?.TryExecute();
						}
					}

					for (int i = 0; i < bindable.Children.Count; ++i)
					{
						CarouselLayoutView layoutView = (CarouselLayoutView)bindable.Children[i];

						// Only a child that is currently hidden is shown. Re-selecting a view that
						// is already visible fires no commands.
						if (i == newValue && layoutView.IsVisible == false)
						{
							layoutView.ShowingCommand?.TryExecute();
							layoutView.IsVisible = true;
							layoutView.ShownCommand?.TryExecute();
						}
					}

					var page = bindable.Indicator;

					if (page != null)
					{
						page.Count = bindable.Children.Count;
						page.SelectedIndex = newValue;
					}

					// Setting this runs the SelectedView handler, which publishes the toolbar
					// items and raises the change notifications.
					bindable.SelectedView = (CarouselLayoutView)bindable.Children[newValue];

					bindable.InvalidateMeasure();
					bindable.InvalidateLayout();
				});

		/// <summary>
		/// Only this class writes this value. With OneWayToSource, a binding pushes the selected
		/// view out to its source.
		/// </summary>
		public static readonly BindableProperty SelectedViewProperty = BindablePropertyHelper.Create<CarouselLayout, CarouselLayoutView>(nameof(SelectedView),
				defaultBindingMode: BindingMode.OneWayToSource,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					bindable.UpdateToolbarItems();

					bindable.SelectedViewChanged?.Invoke(bindable, bindable.SelectedView);
					bindable.SelectedViewChangedCommand?.TryExecute(bindable.SelectedView);
				});


		public static BindableProperty SelectedViewChangedCommandProperty = BindablePropertyHelper.Create<CarouselLayout, IBaseCommand>("SelectedViewChangedCommand",
				defaultBindingMode: BindingMode.OneWay);

		public event SelectedViewChangedEventHandler SelectedViewChanged;

		public CarouselLayout()
		{
			this.VerticalOptions = this.HorizontalOptions = LayoutOptions.FillAndExpand;

			this.Swiped += CarouselLayout_Swiped;
			this.Panned += CarouselLayout_Panned;
		}

		private void CarouselLayout_Panned(object sender, PanEventArgs e)
		{
			if (DateTime.Now < s_ignoreSwipeGestureUntil)
				return;

			if (Children.Count < 1)
				return;

			// The previous total distance is rebuilt from the delta, so a page changes only on the
			// single update that first crosses 30 units. Example: total 35 with delta 8 gives 27,
			// which crosses +30 and goes back one page. Later updates at 40 or 50 do nothing. A
			// leftward pan past -30 goes forward, and the index is clamped at both ends.
			var previousX = e.TotalDistance.X - e.DeltaDistance.X;

			if (e.TotalDistance.X > 30 && previousX <= 30)
			{
				SelectedIndex = Math.Max(0, this.SelectedIndex - 1);
				e.Handled = true;
			}
			else if (e.TotalDistance.X < -30 && previousX >= -30)
			{
				SelectedIndex = Math.Min(Children.Count - 1, this.SelectedIndex + 1);
				e.Handled = true;
			}
		}

		private void CarouselLayout_Swiped(object sender, SwipeEventArgs e)
		{
			// Only left and right swipes check the ignore window. Other directions reach the
			// switch and do nothing.
			if (e.Direction == Direction.Left || e.Direction == Direction.Right)
			{
				if (DateTime.Now < s_ignoreSwipeGestureUntil)
					return;
			}

			if (Children.Count < 1)
				return;

			switch (e.Direction)
			{
				case Direction.Left:
					SelectedIndex = Math.Min(Children.Count - 1, this.SelectedIndex + 1);
					break;

				case Direction.Right:
					SelectedIndex = Math.Max(0, this.SelectedIndex - 1);
					break;
			}
		}

		/// <summary>
		/// Drag handlers call this on every update, and each call moves the window 700 ms ahead.
		/// Suppression therefore lasts as long as updates keep coming.
		/// </summary>
		public static void BeginIgnoreSwipeGesture()
		{
			s_ignoreSwipeGestureUntil = DateTime.Now + TimeSpan.FromMilliseconds(700);
		}

		public static void EndIgnoreSwipeGesture()
		{
			// This leaves a shorter 500 ms tail instead of clearing the window, so a swipe that
			// ends a drag is still ignored.
			s_ignoreSwipeGestureUntil = DateTime.Now + TimeSpan.FromMilliseconds(500);
		}

		protected override void OnChildAdded(Element child)
		{
			if (child is VisualElement childElement)
			{
				// A new child is shown only if it lands at SelectedIndex. Any other VisualElement
				// is hidden, so only the selected page is visible. A different view that was
				// selected before is hidden first, with its commands.
				if (Children.Count > SelectedIndex && childElement == Children[SelectedIndex])
				{
					CarouselLayoutView carouselLayoutView = child as CarouselLayoutView;

					if (SelectedView != null && SelectedView != carouselLayoutView)
					{
						CarouselLayoutView layoutView = SelectedView;

						layoutView.HidingCommand.TryExecute();
						layoutView.IsVisible = false;
						layoutView.HiddenCommand.TryExecute();
					}

					SelectedView = carouselLayoutView;

					if (carouselLayoutView != null)
					{
						carouselLayoutView.ShowingCommand.TryExecute();
						carouselLayoutView.IsVisible = true;
						carouselLayoutView.ShownCommand.TryExecute();
					}
				}
				else
				{
					childElement.IsVisible = false;
				}
			}

			base.OnChildAdded(child);
			this.InvalidateMeasure();
			this.InvalidateLayout();
		}

		public CarouselIndicator Indicator
		{
			get => (CarouselIndicator)GetValue(IndicatorProperty);
			set => SetValue(IndicatorProperty, value);
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set => SetValue(SelectedIndexProperty, value);
		}

		public void UpdateToolbarItems()
		{
			// With no selected view an empty list is sent, so subscribers receive no toolbar
			// items. The list is the message sender and true is the argument, so subscribers must
			// register for that sender type with a bool argument.
			IEnumerable<ToolbarItem> toolbarItems = SelectedView?.ToolbarItems ?? new ObservableCollection<ToolbarItem>();

			MessagingCenter.Send(toolbarItems.ToList(), "UpdateToolbarItems", true);
		}

		public CarouselLayoutView SelectedView
		{
			get => (CarouselLayoutView)GetValue(SelectedViewProperty);
			private set => SetValue(SelectedViewProperty, value);
		}

		public IBaseCommand SelectedViewChangedCommand
		{
			get => (IBaseCommand)GetValue(SelectedViewChangedCommandProperty);
			private set => SetValue(SelectedViewChangedCommandProperty, value);
		}
	}
}
