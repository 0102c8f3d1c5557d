using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Carousel
{
    /// <summary>
    /// Carousel view.
    /// </summary>
    public abstract class CarouselLayoutView : ContentView
    {
        /// <summary>
        /// Showing command <see cref="BindableProperty"/>.
        /// </summary>
        public static readonly BindableProperty ShowingCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(ShowingCommand), null, BindingMode.OneWay, null);

        /// <summary>
        /// Shown command <see cref="BindableProperty"/>.
        /// </summary>
        public static readonly BindableProperty ShownCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(ShownCommand), null, BindingMode.OneWay, null);

        /// <summary>
        /// Hiding command <see cref="BindableProperty"/>.
        /// </summary>
        public static readonly BindableProperty HidingCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(HidingCommand), null, BindingMode.OneWay, null);

        /// <summary>
        /// Hidden command <see cref="BindableProperty"/>.
        /// </summary>
        public static readonly BindableProperty HiddenCommandProperty = BindablePropertyHelper.Create<CarouselLayoutView, IBaseCommand>(nameof(HiddenCommand), null, BindingMode.OneWay, null);

        /// <summary>
        /// Toolbar items <see cref="BindableProperty"/>.
        /// </summary>
        public static readonly BindableProperty ToolbarItemsProperty = BindablePropertyHelper.Create<CarouselLayoutView, ObservableCollection<ToolbarItem>>(nameof(ToolbarItems), null, BindingMode.OneWay, null);

        /// <summary>
        /// Title <see cref="BindableProperty"/>.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindablePropertyHelper.Create<CarouselLayoutView, string>(nameof(Title), string.Empty, BindingMode.OneWay, null);

        /// <summary>
        /// Create a new instance of <see cref="CarouselLayoutView"/>.
        /// </summary>
        protected CarouselLayoutView()
        {
        }

        /// <summary>
        /// Carousel showing command.
        /// </summary>
        public IBaseCommand ShowingCommand
        {
            // CarouselLayout runs this command just before setting IsVisible to true. A null
            // command is skipped.
            get { return (IBaseCommand)GetValue(ShowingCommandProperty); }
            set { SetValue(ShowingCommandProperty, value); }
        }

        /// <summary>
        /// Carousel shown command.
        /// </summary>
        public IBaseCommand ShownCommand
        {
            // This runs after the view becomes visible, including when the view is added at the
            // selected index.
            get { return (IBaseCommand)GetValue(ShownCommandProperty); }
            set { SetValue(ShownCommandProperty, value); }
        }

        /// <summary>
        /// Carousel hiding command.
        /// </summary>
        public IBaseCommand HidingCommand
        {
            // This runs just before IsVisible is set to false, and only for a view that was
            // visible when the selection moved away.
            get { return (IBaseCommand)GetValue(HidingCommandProperty); }
            set { SetValue(HidingCommandProperty, value); }
        }

        /// <summary>
        /// Carousel hidden command.
        /// </summary>
        public IBaseCommand HiddenCommand
        {
            // This runs after the view has been hidden. A null command is skipped.
            get { return (IBaseCommand)GetValue(HiddenCommandProperty); }
            set { SetValue(HiddenCommandProperty, value); }
        }

        /// <summary>
        /// Carousel toolbar items.
        /// </summary>
        public ObservableCollection<ToolbarItem> ToolbarItems
        {
            // This collection is read when the view becomes selected. Null is sent to the host as
            // an empty toolbar.
            get { return (ObservableCollection<ToolbarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        /// <summary>
        /// Carousel title.
        /// </summary>
        public string Title
        {
            // The title defaults to an empty string, not null.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
