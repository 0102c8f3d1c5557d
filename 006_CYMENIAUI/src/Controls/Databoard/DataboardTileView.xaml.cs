/*
 * A Grid tile whose main content grid can be swapped through a bindable property, which keeps that
 * grid as the tile's first child. Subclasses can pick a font size for text by shrinking it until
 * the measured text fits the tile. When the binding context is a DataboardTileViewModel, the
 * tile's measured size comes from its model's view bounds.
 */
using System;
using System.Runtime.CompilerServices;
using CYMENIA.Util;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BindablePropertyHelper = CYMENIA.UI.BindablePropertyHelper;

namespace CYMENIA.UI.Controls.Databoard
{
	public partial class DataboardTileView: Grid
	{
        public static readonly BindableProperty MainGridProperty =
            BindablePropertyHelper.Create<DataboardTileView, Grid>(nameof(MainGrid),
                new Grid(),
                BindingMode.OneWay,
                propertyChanged: OnMainGridChanged);

        private const int MIN_FONT_SIZE = 8;

        /// <summary>
        /// Removes the previous grid only if it is still a child, then puts the new one at index 0
        /// so it sits beneath later children.
        /// </summary>
        private static void OnMainGridChanged(DataboardTileView bindable, Grid oldValue, Grid newValue)
        {
            if (oldValue != null && bindable.Children.Contains(oldValue))
            {
                bindable.Children.Remove(oldValue);
            }

            bindable.Children.Insert(0, newValue);
        }

        public Grid MainGrid
        {
            get => (Grid)GetValue(MainGridProperty);
            set => SetValue(MainGridProperty, value);
        }

		public DataboardTileView()
		{
			InitializeComponent();
		}

        protected static double GetOptimalFontSize(string text, 
            double width, double height, 
            Size margin, 
            string fontName = null)
        {
            var textHelper = DefaultServiceLocator.Get<ITextHelper>();
            // Starting at MaxValue forces at least one measurement, so the first size tried is 98.
            Size size = new Size(double.MaxValue, double.MaxValue);
            int fontSize = 100;

            // Null text skips measuring and returns the starting size of 100.
            if (text == null) return fontSize;

            // Blank or "--" text is measured as "00" so the size still suits a two-digit value.
            if (string.IsNullOrWhiteSpace(text) || text == "--") text = "00";
            
            // The size steps down by 2 (98, 96, …) until the text fits inside the bounds less the
            // margin and 2 more units. It stops at MIN_FONT_SIZE, and returns 8 even if the text
            // still does not fit.
            while ((size.Width > width - margin.Width - 2 || size.Height > height - margin.Height - 2) && fontSize > MIN_FONT_SIZE)
            {
                fontSize -= 2;
                size = textHelper.MeasureTextSize(text, width, fontSize, fontName);
            }

            return fontSize;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // The model's ViewBounds size is returned whatever the constraints are.
            if (BindingContext is DataboardTileViewModel viewModel)
            {
                return new SizeRequest(new Size(viewModel.Model.ViewBounds.Width, viewModel.Model.ViewBounds.Height));
            }
            else
            {
                return base.OnMeasure(widthConstraint, heightConstraint);
            }
        }
    }
}
