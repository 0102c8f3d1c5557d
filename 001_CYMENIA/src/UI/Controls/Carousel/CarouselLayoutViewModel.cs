using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Carousel
{ 
    /// <summary>
    /// Carousel view.
    /// </summary>
    public abstract class CarouselLayoutViewModel : ViewModel
    {
        /// <summary>
        /// Create a new instance of <see cref="CarouselLayoutViewModel"/>.
        /// </summary>
        protected CarouselLayoutViewModel()
        {
            // These commands are created here so that bound views can run them. Shown and Hidden
            // keep IsCurrentTab in step.
            ShownCommand = new BaseCommand(OnShown);
            ShowingCommand = new BaseCommand(OnShowing);
            HiddenCommand = new BaseCommand(OnHidden);
            HidingCommand = new BaseCommand(OnHiding);
        }

        /// <summary>
        /// Default show command.
        /// </summary>
        void OnShown()
        {
            // IsCurrentTab is set before Shown() so that ToolbarItems replaced inside Shown are
            // sent to the host.
            IsCurrentTab = true;
            Shown();
        }

        /// <summary>
        /// Shown event.
        /// </summary>
        public abstract void Shown();

        /// <summary>
        /// Default showing command.
        /// </summary>
        void OnShowing()
        {
            // IsCurrentTab is still false during Showing, so replacing ToolbarItems here sends no
            // message.
            Showing();
        }

        /// <summary>
        /// Showing event.
        /// </summary>
        public abstract void Showing();

        /// <summary>
        /// Default hide complete command.
        /// </summary>
        void OnHidden()
        {
            // IsCurrentTab is cleared before Hidden(), so replacing ToolbarItems inside Hidden no
            // longer messages the host.
            IsCurrentTab = false;
            Hidden();
        }

        /// <summary>
        /// Hidden event.
        /// </summary>
        public abstract void Hidden();

        /// <summary>
        /// Default hide command.
        /// </summary>
        void OnHiding()
        {
            Hiding();
        }

        /// <summary>
        /// Hiding event.
        /// </summary>
        public abstract void Hiding();

        /// <summary>
        /// Is this the currently visible tab?
        /// </summary>
        public bool IsCurrentTab { get; private set; }

        private ObservableCollection<ToolbarItem> _toolbarItems;
        /// <summary>
        /// Carousel toolbar items.
        /// </summary>
        public ObservableCollection<ToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
            protected set
            {
                // The old collection is unsubscribed first, so it no longer drives messages after
                // it is replaced.
                if (_toolbarItems != null)
                    _toolbarItems.CollectionChanged -= ToolbarItemsChanged;
                _toolbarItems = value;
                // Each change to the new collection sends its items with the flag false, whether
                // or not this is the current tab.
                if (_toolbarItems != null)
                    _toolbarItems.CollectionChanged += ToolbarItemsChanged;
                // Replacing the collection messages the host only from the current tab, with the
                // flag true. Null is sent as an empty list.
                if (IsCurrentTab)
                {
                    // Tell the host shell/layout to update the toolbar items
                    MessagingCenter.Send(_toolbarItems?.ToList() ?? new List<ToolbarItem>(), "UpdateToolbarItems", true);
                }
            }
        }

        /// <summary>
        /// If the current view's toolbar events are changed, update the shell/layout toolbar items.
        /// </summary>
        private void ToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Tell the host shell/layout to update the toolbar items
            if (IsCurrentTab)
                MessagingCenter.Send(((ObservableCollection<ToolbarItem>)sender).ToList(), "UpdateToolbarItems", false);
        }

        /// <summary>
        /// Carousel show command.
        /// </summary>
        public IBaseCommand ShownCommand { get; protected set; }

        /// <summary>
        /// Carousel showing command.
        /// </summary>
        public IBaseCommand ShowingCommand { get; protected set; }

        /// <summary>
        /// Carousel hidden command.
        /// </summary>
        public IBaseCommand HiddenCommand { get; protected set; }

        /// <summary>
        /// Carousel hiding command.
        /// </summary>
        public IBaseCommand HidingCommand { get; protected set; }

        /// <summary>
        /// Setting the title goes through SetProperty, which raises change notification. The
        /// generic class's Title below is a plain auto-property.
        /// </summary>
        private string _title;
        /// <summary>
        /// Carousel title.
        /// </summary>
        public string Title { get => _title; protected set => SetProperty(ref _title, value); }
    }

    /// <summary>
    /// Carousel view.
    /// </summary>
    public abstract class CarouselLayoutViewModel<TModel> : ViewModel<TModel>
    {
        /// <summary>
        /// Create a new instance of <see cref="CarouselLayoutViewModel"/>.
        /// </summary>
        protected CarouselLayoutViewModel()
            : base(default(TModel))
        {
            // The model starts as default(TModel), which is null for reference types. The commands
            // are then wired the same way as in the non-generic class.
            ShownCommand = new BaseCommand(OnShown);
            ShowingCommand = new BaseCommand(OnShowing);
            HiddenCommand = new BaseCommand(OnHidden);
            HidingCommand = new BaseCommand(OnHiding);
        }

        /// <summary>
        /// Default show command.
        /// </summary>
        void OnShown()
        {
            // IsCurrentTab is set before Shown() so that a toolbar replaced in Shown is sent to
            // the host.
            IsCurrentTab = true;
            Shown();
        }

        /// <summary>
        /// Shown event.
        /// </summary>
        public abstract void Shown();

        /// <summary>
        /// Default showing command.
        /// </summary>
        void OnShowing()
        {
            Showing();
        }

        /// <summary>
        /// Showing event.
        /// </summary>
        public abstract void Showing();

        /// <summary>
        /// Default hide complete command.
        /// </summary>
        void OnHidden()
        {
            // IsCurrentTab is cleared before Hidden(), so a toolbar replaced in Hidden is not
            // sent.
            IsCurrentTab = false;
            Hidden();
        }

        /// <summary>
        /// Hidden event.
        /// </summary>
        public abstract void Hidden();

        /// <summary>
        /// Default hide command.
        /// </summary>
        void OnHiding()
        {
            Hiding();
        }

        /// <summary>
        /// Hiding event.
        /// </summary>
        public abstract void Hiding();

        /// <summary>
        /// Is this the currently visible tab?
        /// </summary>
        public bool IsCurrentTab { get; private set; }

        private ObservableCollection<ToolbarItem> _toolbarItems;
        /// <summary>
        /// Carousel toolbar items.
        /// </summary>
        public ObservableCollection<ToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
            protected set
            {
                // The old collection is detached before the swap so it stops sending toolbar
                // messages.
                if (_toolbarItems != null)
                    _toolbarItems.CollectionChanged -= ToolbarItemsChanged;
                _toolbarItems = value;
                if (_toolbarItems != null)
                    _toolbarItems.CollectionChanged += ToolbarItemsChanged;
                // Replacing the collection messages the host only from the current tab. Null is
                // sent as an empty list.
                if (IsCurrentTab)
                {
                    // Tell the host shell/layout to update the toolbar items
                    MessagingCenter.Send(_toolbarItems?.ToList() ?? new List<ToolbarItem>(), "UpdateToolbarItems", true);
                }
            }
        }

        /// <summary>
        /// If the current view's toolbar events are changed, update the shell/layout toolbar items.
        /// </summary>
        private void ToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Tell the host shell/layout to update the toolbar items
            if (IsCurrentTab)
                MessagingCenter.Send(((ObservableCollection<ToolbarItem>)sender).ToList(), "UpdateToolbarItems", false);
        }

        /// <summary>
        /// Carousel show command.
        /// </summary>
        public IBaseCommand ShownCommand { get; protected set; }

        /// <summary>
        /// Carousel showing command.
        /// </summary>
        public IBaseCommand ShowingCommand { get; protected set; }

        /// <summary>
        /// Carousel hidden command.
        /// </summary>
        public IBaseCommand HiddenCommand { get; protected set; }

        /// <summary>
        /// Carousel hiding command.
        /// </summary>
        public IBaseCommand HidingCommand { get; protected set; }

        /// <summary>
        /// Carousel title.
        /// </summary>
        public string Title { get; protected set; }
    }
}
