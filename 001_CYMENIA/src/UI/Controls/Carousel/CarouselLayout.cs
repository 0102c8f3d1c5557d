using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using MR.Gestures;

namespace CYMENIA.UI.Controls.Carousel
{
    /// <summary>
    /// Represents a carousel layout.
    /// </summary>
    public class CarouselLayout : MR.Gestures.StackLayout
    {
        /// <summary>
        /// Create a new instance of <see cref="CarouselLayout"/>.
        /// </summary>
        public CarouselLayout()
        {
            // Both swipes and pans move the selection, and each move is clamped to the children's
            // range.
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;

            Swiped += CarouselLayout_Swiped;
            Panned += CarouselLayout_Panned;
        }

        private void CarouselLayout_Panned(object sender, PanEventArgs e)
        {
            // While the ignore window is open, pans change nothing.
            if (DateTime.Now < s_ignoreSwipeGestureUntil)
                return;

            if (Children.Count < 1)
                return;

            // Detect sliding motion, once per drag: only the event that crosses 30 pages.
            var previousX = e.TotalDistance.X - e.DeltaDistance.X;

            if (e.TotalDistance.X > 30 && previousX <= 30)
            {
                // A drag of more than 30 to the right goes back one view and stops at the first
                // view.
                SelectedIndex = Math.Max(0, SelectedIndex - 1);
                e.Handled = true;
            }
            else if (e.TotalDistance.X < -30 && previousX >= -30)
            {
                // A drag of more than 30 to the left goes forward one view and stops at the last.
                SelectedIndex = Math.Min(Children.Count - 1, SelectedIndex + 1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Detect swipe gestures and use them to navigate the carousel
        /// </summary>
        private void CarouselLayout_Swiped(object sender, SwipeEventArgs e)
        {
            // Only left and right swipes are held back by the ignore window. Other directions fall
            // through and select nothing.
            switch (e.Direction)
            {
                case Direction.Left:
                case Direction.Right:
                    if (DateTime.Now < s_ignoreSwipeGestureUntil)
                        return;
                    break;
            }

            if (Children.Count < 1)
                return;
            switch (e.Direction)
            {
                // A left swipe selects the next view and a right swipe the previous one, which
                // matches the pan direction.
                case Direction.Left:
                    SelectedIndex = Math.Min(Children.Count - 1, SelectedIndex + 1);
                    break;
                case Direction.Right:
                    SelectedIndex = Math.Max(0, SelectedIndex - 1);
                    break;
            }
        }

        /// <summary>
        /// This field is static, so one ignore window applies to every carousel at once.
        /// </summary>
        private static DateTime s_ignoreSwipeGestureUntil = DateTime.MinValue;

        /// <summary>
        /// Ignore swipe gestures for the next 0.7 seconds
        /// </summary>
        /// <remarks>
        /// This is used to make the carousel ignore swipe gesture setting if
        /// the plot is currently scrolling, for instance.
        /// </remarks>
        public static void BeginIgnoreSwipeGesture()
        {
            // Each call sets the window to 700 ms from now, so repeated calls keep extending it.
            s_ignoreSwipeGestureUntil = DateTime.Now + TimeSpan.FromMilliseconds(700);

        }
        /// <summary>
        /// End ignoring swipe gestures, but do so for 0.5 seconds to allow the current swipe gesture
        /// to end.
        /// </summary>
        public static void EndIgnoreSwipeGesture()
        {
            // This can also shorten the window. For example, Begin at t=0 ends it at 700 ms, while
            // End at t=100 ends it at 600 ms.
            s_ignoreSwipeGestureUntil = DateTime.Now + TimeSpan.FromMilliseconds(500);

        }

        /// <summary>
        /// Carousel <see cref="BindableProperty"/>.
        /// </summary>
        public static BindableProperty IndicatorProperty = BindablePropertyHelper.Create<CarouselLayout, CarouselIndicator>(nameof(Indicator), null,
            BindingMode.Default,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // A newly assigned indicator is synced at once to the current child count and
                // selected index.
                newValue.Count = bindable.Children.Count;
                newValue.SelectedIndex = bindable.SelectedIndex;
            }
            );

        public static BindableProperty SelectedIndexProperty = BindablePropertyHelper.Create<CarouselLayout, int>(nameof(SelectedIndex), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // An out-of-range index changes no visibility, indicator or SelectedView, although
                // the stored value stays out of range.
                if (newValue > bindable.Children.Count - 1 || newValue < 0)
                    return;

                // Every other view is hidden before the new one is shown, so Hiding/Hidden on the
                // old view run before Showing/Shown on the new one. Every child must be a
                // CarouselLayoutView.
                for (var i = 0; i < bindable.Children.Count; i++)
                {
                    var view = (CarouselLayoutView)bindable.Children[i];
                    if (i == newValue)
                        continue;
                    // The view commands run only when visibility actually changes.
                    if (view.IsVisible)
                    {
                        view.HidingCommand?.TryExecute();
                        view.IsVisible = false;
                        view.HiddenCommand?.TryExecute();
                    }
                }

                for (var i = 0; i < bindable.Children.Count; i++)
                {
                    var view = (CarouselLayoutView)bindable.Children[i];
                    if (i != newValue)
                        continue;

                    if (!view.IsVisible)
                    {
                        view.ShowingCommand?.TryExecute();
                        view.IsVisible = true;
                        view.ShownCommand?.TryExecute();
                    }
                }

                var indicator = bindable.Indicator;
                if (indicator != null)
                {
                    indicator.Count = bindable.Children.Count;
                    indicator.SelectedIndex = newValue;
                }

                // SelectedViewProperty's callback updates the toolbar and raises the change
                // notifications.
                bindable.SelectedView = (CarouselLayoutView)bindable.Children[newValue];
                bindable.InvalidateMeasure();
                bindable.InvalidateLayout();
            });
        /// <summary>
        /// OneWayToSource pushes the selected view out to whatever is bound to this property.
        /// </summary>
        public static readonly BindableProperty SelectedViewProperty = BindablePropertyHelper.Create<CarouselLayout, CarouselLayoutView>(nameof(SelectedView), null,
            BindingMode.OneWayToSource,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The toolbar is updated first, then the event is raised, then the command runs,
                // all with the new view.
                bindable.UpdateToolbarItems();
                bindable.SelectedViewChanged?.Invoke(bindable, bindable.SelectedView);
                bindable.SelectedViewChangedCommand?.TryExecute(bindable.SelectedView);
            });
        public static BindableProperty SelectedViewChangedCommandProperty = BindablePropertyHelper.Create<CarouselLayout, IBaseCommand>(nameof(SelectedViewChangedCommand), null, BindingMode.OneWay, null);


        /// <summary>
        /// React to new children being added to the layout.
        /// </summary>
        /// <param name="child">The element being added</param>
        protected override void OnChildAdded(Element child)
        {
            if (child is VisualElement c)
            {
                // A child added at the selected index becomes the selected view and is shown.
                // Every other child is added hidden.
                if (Children.Count > SelectedIndex)
                {
                    if (c == Children[SelectedIndex])
                    {
                        var selectedView = c as CarouselLayoutView;

                        // A different view that was selected before is hidden, and its
                        // Hiding/Hidden commands run.
                        if (SelectedView != null)
                        {
                            if (SelectedView != selectedView)
                            {
                                var o = SelectedView;
                                o.HidingCommand?.TryExecute();
                                o.IsVisible = false;
                                o.HiddenCommand?.TryExecute();
                            }
                        }

                        SelectedView = selectedView;

                        // A child that is not a CarouselLayoutView leaves SelectedView null and
                        // keeps its current visibility.
                        if (selectedView != null)
                        {
                            selectedView.ShowingCommand?.TryExecute();
                            selectedView.IsVisible = true;
                            selectedView.ShownCommand?.TryExecute();
                        }
                    }
                    else
                    {
                        c.IsVisible = false;
                    }
                }
                else
                    c.IsVisible = false;
            }
            base.OnChildAdded(child);

            InvalidateMeasure();
            InvalidateLayout();
        }

        /// <summary>
        /// The Indicator control to update its display when the SelectedIndex changes.
        /// </summary>
        public CarouselIndicator Indicator
        {
            get { return (CarouselIndicator)GetValue(IndicatorProperty); }
            set { SetValue(IndicatorProperty, value); }
        }

        /// <summary>
        /// The selected index within the carousel.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Update the parent page or toolbar with the current selected layout view toolbar items.
        /// </summary>
        public void UpdateToolbarItems()
        {
            // With no selected view or no items, an empty list is sent so the host clears its
            // toolbar.
            var toolbarItems = SelectedView?.ToolbarItems ?? new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();
            // The list itself is the message sender, and the flag here is true. Collection changes
            // from the view model send false.
            MessagingCenter.Send<List<ToolbarItem>, bool>(toolbarItems.ToList(), "UpdateToolbarItems", true);
        }

        /// <summary>
        /// The currently selected carousel view.
        /// </summary>
        public CarouselLayoutView SelectedView
        {
            get { return (CarouselLayoutView)GetValue(SelectedViewProperty); }
            // SelectedView is set only from inside the layout, through SelectedIndex or child
            // addition.
            private set { SetValue(SelectedViewProperty, value); }
        }
        public IBaseCommand SelectedViewChangedCommand
        {
            get { return (IBaseCommand)GetValue(SelectedViewChangedCommandProperty); }
            private set { SetValue(SelectedViewChangedCommandProperty, value); }
        }

        /// <summary>
        /// Invoked when the selected index changes.
        /// </summary>
        public event SelectedViewChangedEventHandler SelectedViewChanged;
    }
}
