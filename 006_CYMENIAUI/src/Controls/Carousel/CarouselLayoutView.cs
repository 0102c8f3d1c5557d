/*
 * Abstract base view for carousel pages that declares one-way bindable properties: four lifecycle
 * commands, toolbar items, a title and a center layout. These mirror the command, ToolbarItems and
 * Title members of CarouselLayoutViewModel, so values flow from the binding source into the view
 * and never back. Only CenterLayout has a change callback, which makes the assigned layout the
 * view's Content.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;


namespace CYMENIA.UI.Controls.Carousel
{
	public abstract class CarouselLayoutView : ContentView
	{
		/// <summary>
		/// Null until bound, so anything that invokes these commands has to check for null first.
		/// </summary>
		public static readonly BindableProperty ShowingCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(ShowingCommand), null, BindingMode.OneWay);
		public IBaseCommand ShowingCommand
		{
			get { return (IBaseCommand)GetValue(ShowingCommandProperty); }
			set { SetValue(ShowingCommandProperty, value); }
		}

		public static readonly BindableProperty ShownCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(ShownCommand), null, BindingMode.OneWay);
		public IBaseCommand ShownCommand
		{
			get { return (IBaseCommand)GetValue(ShownCommandProperty); }
			set { SetValue(ShownCommandProperty, value); }
		}

		public static readonly BindableProperty HidingCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(HidingCommand), null, BindingMode.OneWay);
		public IBaseCommand HidingCommand
		{
			get { return (IBaseCommand)GetValue(HidingCommandProperty); }
			set { SetValue(HidingCommandProperty, value); }
		}

		public static readonly BindableProperty HiddenCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(HiddenCommand), null, BindingMode.OneWay);
		public IBaseCommand HiddenCommand
		{
			get { return (IBaseCommand)GetValue(HiddenCommandProperty); }
			set { SetValue(HiddenCommandProperty, value); }
		}

		/// <summary>
		/// Null by default rather than an empty collection, so readers must handle a missing list.
		/// </summary>
		public static readonly BindableProperty ToolbarItemsProperty = BindablePropertyHelper.Create<CarouselLayoutView, System.Collections.ObjectModel.ObservableCollection<ToolbarItem>>(nameof(ToolbarItems), null, BindingMode.OneWay);
		public System.Collections.ObjectModel.ObservableCollection<ToolbarItem> ToolbarItems
		{
			get { return (System.Collections.ObjectModel.ObservableCollection<ToolbarItem>)GetValue(ToolbarItemsProperty); }
			set { SetValue(ToolbarItemsProperty, value); }
		}

		/// <summary>
		/// Defaults to an empty string, not null, so a page that binds no title still has a usable
		/// value.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindablePropertyHelper.Create<CarouselLayoutView, string>(nameof(Title), string.Empty, BindingMode.OneWay);
		public string Title
        {
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
        }

		/// <summary>
		/// The view's layout, set from XAML; it becomes the view's content.
		/// </summary>
		public static readonly BindableProperty CenterLayoutProperty = BindablePropertyHelper.Create<CarouselLayoutView, View>(nameof(CenterLayout), null, BindingMode.OneWay,
			(view, oldValue, newValue) => view.Content = newValue);
		/// <summary>
		/// Assigning null through the callback clears the view's Content.
		/// </summary>
		public View CenterLayout
		{
			get { return (View)GetValue(CenterLayoutProperty); }
			set { SetValue(CenterLayoutProperty, value); }
		}
	}
}
