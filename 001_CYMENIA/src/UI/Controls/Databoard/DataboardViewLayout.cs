/*
 * Custom layout that creates one child view per item of a bound collection and places each child
 * at the rectangle its tile model holds. Children come from ItemTemplate with the item as binding
 * context, with a ViewCell unwrapped to its View. An INotifyCollectionChanged source keeps the
 * children in step with adds, removes and other changes. When the layout gets a finite positive
 * size, the databoard model recalculates tile areas for that rectangle, and LayoutChildren places
 * each tile child at its ViewBounds. The board model's InvalidateAction is pointed at this layout,
 * so invalidation on the model side triggers a fresh child layout.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Databoard
{
    using Common.Data;
    using Data;
    using Message;
    using UI.Controls.Plot;

    public class DataboardViewLayout : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource",
            typeof (IEnumerable),
            typeof (DataboardViewLayout),
            null, BindingMode.OneWay, null, ItemsChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate",
            typeof (DataTemplate),
            typeof (DataboardViewLayout),
            null, BindingMode.OneWay, null, ItemTemplateChanged);

        /// <summary>
        /// Two-way bound board view model; its model computes the tile areas, and ItemsChanged
        /// hooks its InvalidateAction.
        /// </summary>
        public static readonly BindableProperty DataboardViewModelProperty = BindablePropertyHelper.Create<DataboardViewLayout, DataboardViewModel>("DataboardViewModel", defaultBindingMode: BindingMode.TwoWay);

        public DataboardViewLayout()
        {
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate) GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public DataboardViewModel DataboardViewModel
        {
            get { return (DataboardViewModel)GetValue(DataboardViewModelProperty); }
            set { SetValue(DataboardViewModelProperty, value); }
        }

        protected override void OnSizeAllocated(double width, double height)
        { 
            base.OnSizeAllocated(width, height);
            
            // Zero, negative or infinite sizes are skipped, so tile areas are computed only for a
            // real allocation.
            if (DataboardViewModel != null && DataboardViewModel.Model != null && width > 0 && !double.IsInfinity(width) && height > 0 && !double.IsInfinity(height))
            {
                // Children are relaid only when CalculateTileAreas returns true.
                if (DataboardViewModel.Model.CalculateTileAreas(new Rectangle(0, 0, width, height)))
                {
                    UpdateChildrenLayout();
                }
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (View child in Children)
            {
                var viewModel = child.BindingContext as DataboardTileViewModel;

                // Children without a tile view model or tile model are not positioned here.
                if (viewModel != null && viewModel.Model != null)
                {
                    Rectangle area = viewModel.Model.ViewBounds;
                    // Each tile goes to its ViewBounds; the x, y, width and height passed to this
                    // method are not used.
                    Layout.LayoutChildIntoBoundingRegion(child, area);
                }
            }
        }

        static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IEnumerable newValueAsEnumerable;

            try
            {
                newValueAsEnumerable = newValue as IEnumerable;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            var control = (DataboardViewLayout) bindable;

            var oldObservableCollection = oldValue as INotifyCollectionChanged;
            // Detaching from the old collection stops its later changes from adding views here
            // after the source is replaced.
            if (oldObservableCollection != null)
                oldObservableCollection.CollectionChanged -= control.OnItemsSourceCollectionChanged;

            var newObservableCollection = newValue as INotifyCollectionChanged;

            if (newObservableCollection != null)
                newObservableCollection.CollectionChanged += control.OnItemsSourceCollectionChanged;

            // Binding contexts are cleared before the children are removed, detaching the old tile
            // views from their view models.
            foreach (var child in control.Children)
            {
                child.BindingContext = null;
            }

            control.Children.Clear();

            if (newValueAsEnumerable != null)
            {
                foreach (var item in newValueAsEnumerable)
                {
                    var view = control.CreateChildViewFor(item);
                    if (view != null)
                        control.Children.Add(view);
                }
            }

            // Each items refresh points the board's InvalidateAction at this layout, so
            // Databoard.Invalidate, as called after a tile drag, relays out the children.
            if (control.DataboardViewModel != null)
                control.DataboardViewModel.Model.InvalidateAction = () =>
                    {
                        control.UpdateChildrenLayout();
                    };
            
            control.UpdateChildrenLayout();
            control.InvalidateLayout();
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool childrenLayoutNeeded = false;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var item = e.NewItems[i];
                            var view = CreateChildViewFor(item);

                            // New views go in at their collection index: two items added at
                            // NewStartingIndex 3 land at child positions 3 and 4.
                            if (view != null)
                                Children.Insert(i + e.NewStartingIndex, view);
                        }

                        childrenLayoutNeeded = true;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            // Children are matched by reference equality between the item and the
                            // child's BindingContext.
                            var view = GetViewForItem(item);

                            if (view != null)
                            {
                                view.BindingContext = null;
                                Children.Remove(view);
                            }
                        }

                        childrenLayoutNeeded = true;
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    // Replace, Move and Reset all rebuild every child from the current ItemsSource
                    // instead of updating individual views.
                    foreach (var child in this.Children)
                    {
                        child.BindingContext = null;
                    }

                    Children.Clear();

                    if (ItemsSource != null)
                    {
                        foreach (var item in ItemsSource)
                        {
                            var view = CreateChildViewFor(item);
                            if (view != null)
                                Children.Add(view);
                        }
                    }

                    childrenLayoutNeeded = true;
                    break;
            }

            if (childrenLayoutNeeded)
            {
                UpdateChildrenLayout();
                InvalidateLayout();
            }
        }

        View GetViewForItem(object item)
        {
            foreach (var view in Children)
            {
                if (item == view.BindingContext)
                    return view;
            }

            return null;
        }

        static void ItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (DataboardViewLayout)bindable;

            // A new template rebuilds all children by re-running ItemsChanged with the current
            // source as both old and new value; the handler is removed before it is added again,
            // so it stays attached once.
            if (control != null)
                ItemsChanged(bindable, control.ItemsSource, control.ItemsSource);
        }

        View CreateChildViewFor(object item)
        {
            // Without a template no view is created and the item gets no child.
            if (ItemTemplate != null)
            {
                var content = ItemTemplate.CreateContent() as Element;

                content.BindingContext = item;

                // A ViewCell template returns its inner View; the binding context set on the cell
                // is what GetViewForItem later compares items against.
                if (content is ViewCell)
                    content = (content as ViewCell).View;

                return content as View;
            }

            return null;
        }
    }
}
