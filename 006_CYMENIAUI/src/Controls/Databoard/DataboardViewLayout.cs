/*
 * Places databoard tiles at the positions computed by the board model instead of stacking them.
 * Items from ItemsSource become child views through ItemTemplate. For an observable source, adds
 * and removes patch the children, and other changes rebuild them. On each size allocation the
 * model recomputes tile areas, and LayoutChildren puts each child at its tile's ViewBounds. The
 * model's InvalidateAction points back at this layout so the model can ask for a new layout.
 */
using System.Collections;
using System.Collections.Specialized;
using CYMENIA.Data.DataBoards;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Databoard
{
	public class DataboardViewLayout : Layout<View>
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataboardViewLayout), null,
				BindingMode.OneWay,
				propertyChanged: ItemsChanged);

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(DataboardViewLayout), null,
				BindingMode.OneWay,
				propertyChanged: ItemTemplateChanged);

		public static readonly BindableProperty DataboardViewModelProperty = BindablePropertyHelper.Create<DataboardViewLayout, DataboardViewModel>(nameof(DataboardViewModel),
				defaultBindingMode: BindingMode.TwoWay);

		public DataboardViewLayout()
		{
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate ItemTemplate
		{
			get => (DataTemplate)GetValue(ItemTemplateProperty);
			set => SetValue(ItemTemplateProperty, value);
		}

		public DataboardViewModel DataboardViewModel
		{
			get => (DataboardViewModel)GetValue(DataboardViewModelProperty);
			set => SetValue(DataboardViewModelProperty, value);
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Tile areas are recomputed only when a board model is present and the size is finite
			// and positive. A new layout follows only when CalculateTileAreas returns true.
			if (DataboardViewModel != null && DataboardViewModel.Model != null
				&& width > 0 && !double.IsInfinity(width)
				&& height > 0 && !double.IsInfinity(height)
				&& DataboardViewModel.Model.CalculateTileAreas(new Rectangle(0, 0, width, height)))
			{
				UpdateChildrenLayout();
			}
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (View child in Children)
			{
				// A child whose binding context is not a tile view model with a model is not
				// positioned.
				if (child.BindingContext is DataboardTileViewModel tileViewModel && tileViewModel.Model != null)
				{
					Rectangle bounds = tileViewModel.Model.ViewBounds;

					LayoutChildIntoBoundingRegion(child, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height));
				}
			}
		}

		/// <summary>
		/// This serves both a new source and a template change. It moves the collection-changed
		/// subscription to the new source, clears the binding contexts of the old children, then
		/// builds one view per item.
		/// </summary>
		private static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var items = newValue as IEnumerable;
			var control = (DataboardViewLayout)bindable;

			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= control.OnItemsSourceCollectionChanged;

			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += control.OnItemsSourceCollectionChanged;

			foreach (View child in control.Children)
				child.BindingContext = null;

			control.Children.Clear();

			if (items != null)
			{
				foreach (object item in items)
				{
					View view = control.CreateChildViewFor(item);
					if (view != null)
						control.Children.Add(view);
				}
			}

			// The hook is set only if DataboardViewModel is already assigned at this point. A view
			// model bound later is not hooked until the items change again.
			if (control.DataboardViewModel != null && control.DataboardViewModel.Model != null)
				control.DataboardViewModel.Model.InvalidateAction = () => control.UpdateChildrenLayout();

			control.UpdateChildrenLayout();
			control.InvalidateLayout();
		}

		private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			bool changed = false;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					if (e.NewItems != null)
					{
						for (int i = 0; i < e.NewItems.Count; i++)
						{
							object item = e.NewItems[i];
							if (item != null)
							{
								View view = CreateChildViewFor(item);
								// A new view is inserted at its item's source index. Example: two
								// items added at NewStartingIndex 3 go to child positions 3 and 4,
								// which assumes that child positions match source positions.
								if (view != null)
									Children.Insert(i + e.NewStartingIndex, view);
							}
						}

						changed = true;
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					if (e.OldItems != null)
					{
						foreach (object item in e.OldItems)
						{
							if (item != null)
							{
								// Removed items are matched to their views by the reference of the
								// binding context.
								View view = GetViewForItem(item);
								if (view != null)
								{
									view.BindingContext = null;
									Children.Remove(view);
								}
							}
						}

						changed = true;
					}
					break;

				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
				// Replace, Move and Reset rebuild every child from the current ItemsSource and
				// skip null items.
				case NotifyCollectionChangedAction.Reset:
					foreach (View child in Children)
						child.BindingContext = null;

					Children.Clear();

					if (ItemsSource != null)
					{
						foreach (object item in ItemsSource)
						{
							if (item != null)
							{
								View view = CreateChildViewFor(item);
								if (view != null)
									Children.Add(view);
							}
						}
					}

					changed = true;
					break;
			}

			if (changed)
			{
				UpdateChildrenLayout();
				InvalidateLayout();
			}
		}

		private View GetViewForItem(object item)
		{
			foreach (View child in Children)
			{
				if (item == child.BindingContext)
					return child;
			}

			return null;
		}

		private static void ItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is DataboardViewLayout control)
				ItemsChanged(bindable, control.ItemsSource, control.ItemsSource);
		}

		private View CreateChildViewFor(object item)
		{
			// Without a template, no views are created. The binding context is set on the template
			// root before a ViewCell is unwrapped to its View.
			if (ItemTemplate != null)
			{
				var content = ItemTemplate.CreateContent() as Element;
				content.BindingContext = item;

				if (content is ViewCell viewCell)
					content = viewCell.View;

				return content as View;
			}

			return null;
		}
	}
}
