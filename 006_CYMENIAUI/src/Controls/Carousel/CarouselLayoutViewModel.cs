/*
 * Base view models for carousel pages, one plain and one carrying a TModel, with the same
 * lifecycle logic. Each constructor wraps private handlers in four commands, and the Shown and
 * Hidden handlers set IsCurrentTab before calling the subclass's abstract hook. While a page is
 * current, replacing ToolbarItems or editing its contents sends a copied list through
 * MessagingCenter under "UpdateToolbarItems", with true for a replacement and false for an
 * in-place edit. Until ShownCommand runs, toolbar changes are not sent.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;


namespace CYMENIA.UI.Controls.Carousel
{
	public abstract class CarouselLayoutViewModel : ViewModel
	{
        #region Abstract methods

		public abstract void Shown();
		public abstract void Showing();
		public abstract void Hidden();
		public abstract void Hiding();

		#endregion

		/// <summary>
		/// The setter keeps exactly one CollectionChanged subscription, always on the collection
		/// currently held.
		/// </summary>
		private ObservableCollection<ToolbarItem> _toolbarItems;
		private string _title;


		/// <summary>
		/// Only HiddenCommand clears this; HidingCommand leaves it true.
		/// </summary>
		public bool IsCurrentTab { get; private set; }

		public ObservableCollection<ToolbarItem> ToolbarItems
        {
			get => _toolbarItems;
			protected set
            {
				// Unsubscribing first stops edits to the discarded collection from still
				// broadcasting.
				if (_toolbarItems != null)
					_toolbarItems.CollectionChanged -= ToolbarItemsChanged;

				_toolbarItems = value;
				if (_toolbarItems != null)
					_toolbarItems.CollectionChanged += ToolbarItemsChanged;

				// A null collection is sent as an empty list, so receivers never get null; ToList
				// sends a snapshot, not the live collection.
				if (IsCurrentTab)
					MessagingCenter.Send((_toolbarItems ?? new ObservableCollection<ToolbarItem>()).ToList(), "UpdateToolbarItems", true);
			}
        }

		/// <summary>
		/// The sender is the collection subscribed in the setter, so the cast holds.
		/// </summary>
		private void ToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsCurrentTab)
				MessagingCenter.Send(((ObservableCollection<ToolbarItem>)sender).ToList(), "UpdateToolbarItems", false);
		}

		public IBaseCommand ShownCommand { get; protected set; }

		public IBaseCommand ShowingCommand { get; protected set; }

		public IBaseCommand HiddenCommand { get; protected set; }

		public IBaseCommand HidingCommand { get; protected set; }
		
		public string Title { get => _title;
			protected set => SetProperty(ref _title, value); }

		/// <summary>
		/// Commands are built once here; subclasses can replace them through the protected setters.
		/// </summary>
		protected CarouselLayoutViewModel() 
		{
			ShownCommand = new BaseCommand(OnShown);
			ShowingCommand = new BaseCommand(OnShowing);
			HiddenCommand = new BaseCommand(OnHidden);
			HidingCommand = new BaseCommand(OnHiding);
		}

		#region Methods

		/// <summary>
		/// The flag is set before Shown so that toolbar items assigned inside the hook are
		/// broadcast at once.
		/// </summary>
		private void OnShown()
        {
			IsCurrentTab = true;
			Shown();
        }

		private void OnShowing()
        {
			Showing();
        }

		/// <summary>
		/// Cleared before Hidden, so toolbar changes made in the hook are no longer sent.
		/// </summary>
		private void OnHidden()
		{
			IsCurrentTab = false;
			Hidden();
		}

		private void OnHiding()
		{
			Hiding();
		}

		#endregion
	}

	/// <summary>
	/// Same as the plain class above, but Title is a plain auto-property without SetProperty.
	/// </summary>
	public abstract class CarouselLayoutViewModel<TModel> : ViewModel<TModel>
	{
        #region Abstract methods

		public abstract void Shown();
		public abstract void Showing();
		public abstract void Hidden();
		public abstract void Hiding();

		#endregion

		private ObservableCollection<ToolbarItem> _toolbarItems;

		public bool IsCurrentTab { get; private set; }

		public ObservableCollection<ToolbarItem> ToolbarItems
		{
			get => _toolbarItems;
			protected set
			{
				if (_toolbarItems != null)
					_toolbarItems.CollectionChanged -= ToolbarItemsChanged;

				_toolbarItems = value;
				if (_toolbarItems != null)
					_toolbarItems.CollectionChanged += ToolbarItemsChanged;

				if (IsCurrentTab)
					MessagingCenter.Send((_toolbarItems ?? new ObservableCollection<ToolbarItem>()).ToList(), "UpdateToolbarItems", true);
			}
		}

		private void ToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsCurrentTab)
				MessagingCenter.Send(((ObservableCollection<ToolbarItem>)sender).ToList(), "UpdateToolbarItems", false);
		}

		public IBaseCommand ShownCommand { get; protected set; }

		public IBaseCommand ShowingCommand { get; protected set; }

		public IBaseCommand HiddenCommand { get; protected set; }

		public IBaseCommand HidingCommand { get; protected set; }

		public string Title { get; protected set; }

		/// <summary>
		/// The model starts as default(TModel), for example null for a reference type.
		/// </summary>
		protected CarouselLayoutViewModel() : base(default(TModel))
		{
			ShownCommand = new BaseCommand(OnShown);
			ShowingCommand = new BaseCommand(OnShowing);
			HiddenCommand = new BaseCommand(OnHidden);
			HidingCommand = new BaseCommand(OnHiding);
		}

		#region Methods

		private void OnShown()
		{
			IsCurrentTab = true;
			Shown();
		}

		private void OnShowing()
		{
			Showing();
		}

		private void OnHidden()
		{
			IsCurrentTab = false;
			Hidden();
		}

		private void OnHiding()
		{
			Hiding();
		}

		#endregion
	}
}
