/*
 * Grid-based tile view that keeps a replaceable inner grid as its first child and sizes itself
 * from the bound tile's layout bounds. Setting MainGrid removes the previous inner grid if it is
 * still a child and inserts the new one at index 0, so it sits beneath children added later.
 * Measuring uses the tile view model's ViewBounds when one is bound and normal Grid measurement
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls.Databoard
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DataboardTileView : Grid
    {
        public static readonly BindableProperty MainGridProperty = BindablePropertyHelper.Create<DataboardTileView, Grid>(nameof(MainGrid), new Grid(), defaultBindingMode: BindingMode.OneWay,
            onPropertyChanged: OnMainGridChanged);

        static void OnMainGridChanged(DataboardTileView bindable, Grid oldValue, Grid newValue)
        {
            if (oldValue != null && bindable.Children.Contains(oldValue))
                bindable.Children.Remove(oldValue);

            bindable.Children.Insert(0, newValue);
        }

        public Grid MainGrid
        {
            get { return (Grid)GetValue(MainGridProperty); }
            set { SetValue(MainGridProperty, value); }
        }

        public DataboardTileView()
        {
            // Assigning a new grid replaces the property's default, which raises OnMainGridChanged
            // and inserts it at index 0 before InitializeComponent adds the XAML children.
            MainGrid = new Grid();
            InitializeComponent();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var viewModel = BindingContext as DataboardTileViewModel;

            // Constraints are ignored while a tile view model is bound: ViewBounds of 200×100
            // always request 200×100.
            if (viewModel != null)
                return new SizeRequest(new Size(viewModel.Model.ViewBounds.Width, viewModel.Model.ViewBounds.Height));
            else
                return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
