/*
 * Sizes and arranges a databoard tile's header, value and units labels. The constructor points the
 * labels at the view's own bindable properties, subscribes to layout-orientation messages and
 * applies the current orientation. During size allocation, a label whose floored size has changed
 * by more than one unit gets a new font size, found by searching down from 100 until its text
 * fits. Value text changes also refit the value font when the text grows or becomes or leaves
 * blank. Units text changes record whether a unit exists, which decides how many grid rows the
 * header or value label spans.
 */
using System;
using Xamarin.Forms;
using CYMENIA.UI.Message;
using CYMENIA.UI.Orientation;
using CYMENIA.Util;

namespace CYMENIA.UI.Controls.Databoard
{
    public partial class DataboardTileLabelView : DataboardTileView
    {
        /// <summary>
        /// Lower bound of the font search; the search steps by 2 from 100, so the smallest size it
        /// can return is exactly 8.
        /// </summary>
        private const int MIN_FONT_SIZE = 8;

        /// <summary>
        /// Floored label sizes from the previous allocation; they start at 0,0, so the first layout
        /// that gives a label more than one unit of width or height triggers a fit.
        /// </summary>
        private Size _lastHeaderSize;
        private Size _lastValueSize;
        private Size _lastUnitsSize;

        /// <summary>
        /// Font sizes default to 24, 32 and 24 and are overwritten by the fitting code in this
        /// class.
        /// </summary>
        public static readonly BindableProperty HeaderFontSizeProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, double>(nameof(HeaderFontSize),
                24d, BindingMode.TwoWay);

        public static readonly BindableProperty ValueFontSizeProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, double>(nameof(ValueFontSize),
                32d, BindingMode.TwoWay);

        public static readonly BindableProperty UnitsFontSizeProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, double>(nameof(UnitsFontSize),
                24d, BindingMode.TwoWay);

        public static readonly BindableProperty HeaderTextProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, string>(nameof(HeaderText),
                string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to the placeholder string; each change goes through OnValueTextChanged, which
        /// may refit the value font.
        /// </summary>
        public static readonly BindableProperty ValueTextProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, string>(nameof(ValueText),
                DataboardTileLabelViewModel.DefaultTileLabelValue, BindingMode.TwoWay, propertyChanged: OnValueTextChanged);

        /// <summary>
        /// Each change updates the hasUnit flag and rearranges the grid.
        /// </summary>
        public static readonly BindableProperty UnitsTextProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, string>(nameof(UnitsText),
                string.Empty, BindingMode.TwoWay, propertyChanged: OnUnitsTextChanged);

        public static readonly BindableProperty ValueTextColorProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, Color>(nameof(ValueTextColor),
                Color.Black, BindingMode.TwoWay);

        public static readonly BindableProperty LabelTextColorProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, Color>(nameof(LabelTextColor),
                Color.Black, BindingMode.TwoWay);

        public static readonly BindableProperty UnitsVisibleProperty =
            BindablePropertyHelper.Create<DataboardTileLabelView, bool>(nameof(UnitsVisible),
                true, BindingMode.TwoWay);

        /// <summary>
        /// Horizontal padding of 20 per label, subtracted from the label width together with 2 more
        /// before text counts as fitting; height loses only the extra 2.
        /// </summary>
        private static readonly Size HeaderMargin = new Size(20, 0);
        private static readonly Size ValueMargin = new Size(20, 0);
        private static readonly Size UnitsMargin = new Size(20, 0);

        public DataboardTileLabelView()
        {
            InitializeComponent();

            // Setting the context to this makes bindings on these elements read the view's own
            // properties instead of an inherited context.
            MainGridObject.BindingContext = this;
            HeaderLabel.BindingContext = this;
            UnitsLabel.BindingContext = this;
            ValueLabel.BindingContext = this;

            // Rearranges the grid whenever a layout-orientation message arrives; the call below
            // applies the orientation already in effect at construction.
            MessageHelper.Subscribe<LayoutOrientationEvent>(this,
                (sender, args) => ChangeLayoutOrientation());

            ChangeLayoutOrientation();
        }

        public double HeaderFontSize { get => (double)GetValue(HeaderFontSizeProperty); set => SetValue(HeaderFontSizeProperty, value); }
        public double ValueFontSize { get => (double)GetValue(ValueFontSizeProperty); set => SetValue(ValueFontSizeProperty, value); }
        public double UnitsFontSize { get => (double)GetValue(UnitsFontSizeProperty); set => SetValue(UnitsFontSizeProperty, value); }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public string ValueText { get => (string)GetValue(ValueTextProperty); set => SetValue(ValueTextProperty, value); }
        public string UnitsText { get => (string)GetValue(UnitsTextProperty); set => SetValue(UnitsTextProperty, value); }
        public Color ValueTextColor { get => (Color)GetValue(ValueTextColorProperty); set => SetValue(ValueTextColorProperty, value); }
        public Color LabelTextColor { get => (Color)GetValue(LabelTextColorProperty); set => SetValue(LabelTextColorProperty, value); }
        public bool UnitsVisible { get => (bool)GetValue(UnitsVisibleProperty); set => SetValue(UnitsVisibleProperty, value); }

        /// <summary>
        /// True when UnitsText is non-empty; it stays false until UnitsText first changes, since
        /// the empty default raises no change callback.
        /// </summary>
        private bool hasUnit;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Returns before measuring when the units or value label is not yet available.
            if (UnitsLabel == null || ValueLabel == null || UnitsLabel == null)
            {
                return;
            }

            // Flooring plus the one-unit tolerance in IsSizeEqual keeps sub-pixel jitter from
            // rerunning the measuring loop.
            var headerSize = new Size(
                    Math.Floor(HeaderLabel.Width),
                    Math.Floor(HeaderLabel.Height));

            var valueSize = new Size(
                    Math.Floor(ValueLabel.Width),
                    Math.Floor(ValueLabel.Height));

            var unitsSize = new Size(
                    Math.Floor(UnitsLabel.Width),
                    Math.Floor(UnitsLabel.Height));

            if (!IsSizeEqual(_lastHeaderSize, headerSize))
            {
                _lastHeaderSize = headerSize;

                // The fit uses the unfloored width and height; the floored size only decides
                // whether to refit.
                HeaderFontSize = GetOptimalFontSize(HeaderText, HeaderLabel.Width,
                    HeaderLabel.Height, HeaderMargin);
            }

            if (!IsSizeEqual(_lastValueSize, valueSize))
            {
                _lastValueSize = valueSize;

                ValueFontSize = GetOptimalFontSize(ValueText, ValueLabel.Width,
                    ValueLabel.Height, ValueMargin);
            }
            if (!IsSizeEqual(_lastUnitsSize, unitsSize))
            {
                _lastUnitsSize = unitsSize;

                UnitsFontSize = GetOptimalFontSize(UnitsText, UnitsLabel.Width,
                    UnitsLabel.Height, UnitsMargin);
            }
        }

        /// <summary>
        /// Sizes count as equal when both dimensions differ by at most 1: 120x40 and 121x40 are
        /// equal, 120x40 and 122x40 are not. An element not yet laid out reports -1 in
        /// Xamarin.Forms, which is within tolerance of the initial 0.
        /// </summary>
        private bool IsSizeEqual(Size a, Size b)
        {
            return Math.Abs(a.Width - b.Width) <= 1d &&
                Math.Abs(a.Height - b.Height) <= 1d;
        }

        private static void OnValueTextChanged(DataboardTileLabelView bindable, string oldValue, string newValue)
        {
            if (bindable.ValueLabel != null)
            {
                // Shorter text still fits at the current size, so only growth or a blank case
                // refits: "9" to "10" refits, "123" to "99" does not, and any change from or to
                // null or blank refits.
                if (string.IsNullOrWhiteSpace(oldValue) ||
                    string.IsNullOrWhiteSpace(newValue) ||
                    oldValue.Length < newValue.Length)
                {
                    // Measures against the label's current width and height at the moment the text
                    // changes.
                    bindable.ValueFontSize = GetOptimalFontSize(newValue,
                        bindable.ValueLabel.Width,
                        bindable.ValueLabel.Height, ValueMargin);
                }
            }
        }

        private static void OnUnitsTextChanged(DataboardTileLabelView bindable, string oldValue, string newValue)
        {
            if (bindable == null)
            {
                return;
            }
            // An empty or null units string counts as having no unit.
            bindable.hasUnit = !string.IsNullOrEmpty(newValue);
            bindable.ChangeLayoutOrientation();
        }

        /// <summary>
        /// Searches downward: starting at 100 with an unbounded measured size, it drops by 2 and
        /// measures the text wrapped at the given width until the result fits within width and
        /// height minus margin minus 2, or size 8 is reached. For example, width 200, height 60 and
        /// margin 20x0 require at most 178 wide and 58 tall.
        /// </summary>
        private static double GetOptimalFontSize(string text, double width, double height, Size margin,
            string fontName = null)
        {
            var textHelper = DefaultServiceLocator.Get<ITextHelper>();
            var size = new Size(double.MaxValue, double.MaxValue);

            int fontSize = 100;

            // Null text returns 100 without measuring.
            if (text == null)
            {
                return fontSize;
            }

            // Blank text and the placeholder are measured as "00", so an empty tile is sized as
            // for a two-character value.
            if (string.IsNullOrWhiteSpace(text) ||
                (text == DataboardTileLabelViewModel.DefaultTileLabelValue))
            {
                text = "00";
            }

            // The initial size is MaxValue, so the loop always measures at least once and 98 is
            // the largest size it returns for non-null text.
            while ((size.Width > (width - margin.Width - 2) ||
                size.Height > (height - margin.Height - 2))
                && fontSize > MIN_FONT_SIZE)
            {
                fontSize = fontSize - 2;

                size = textHelper.MeasureTextSize(text, width, fontSize, fontName);
            }

            return fontSize;
        }

        /// <summary>
        /// Places the labels for the current orientation, returning early when the orientation
        /// manager or header label is unavailable.
        /// </summary>
        private void ChangeLayoutOrientation()
        {
            var layoutOrientationManager = DefaultServiceLocator.Get<LayoutOrientationManager>();

            if (layoutOrientationManager == null ||
                HeaderLabel == null)
            {
                return;
            }

            // Landscape puts the header in column 0 from row 1 and the value in column 1 across
            // rows 1 and 2; the header takes both rows only when there is no unit.
            if (layoutOrientationManager.CurrentLayoutOrientation == LayoutOrientation.Landscape)
            {
                Grid.SetColumn(HeaderLabel, 0);
                Grid.SetColumnSpan(HeaderLabel, 1);

                Grid.SetRow(HeaderLabel, 1);

                if (hasUnit)
                {
                    Grid.SetRowSpan(HeaderLabel, 1);
                }
                else
                {
                    Grid.SetRowSpan(HeaderLabel, 2);
                }

                Grid.SetColumn(ValueLabel, 1);
                Grid.SetColumnSpan(ValueLabel, 1);

                Grid.SetRow(ValueLabel, 1);
                Grid.SetRowSpan(ValueLabel, 2);

                Grid.SetColumnSpan(UnitsLabel, 1);

                // The header row shrinks to its content in landscape.
                headerRow.Height = GridLength.Auto;
            }
            else
            {
                // Any other orientation puts the header across both columns in row 0 and the value
                // across both columns from row 1, adding row 2 when no unit is shown.
                Grid.SetColumn(HeaderLabel, 0);
                Grid.SetColumnSpan(HeaderLabel, 2);

                Grid.SetRow(HeaderLabel, 0);
                Grid.SetRowSpan(HeaderLabel, 1);

                Grid.SetColumn(ValueLabel, 0);
                Grid.SetColumnSpan(ValueLabel, 2);

                Grid.SetRow(ValueLabel, 1);

                if (hasUnit)
                {
                    Grid.SetRowSpan(ValueLabel, 1);
                }
                else
                {
                    Grid.SetRowSpan(ValueLabel, 2);
                }

                Grid.SetColumnSpan(UnitsLabel, 2);

                // The header row takes a two-star share of the height in this arrangement.
                headerRow.Height = new GridLength(2, GridUnitType.Star);
            }
        }
    }
}
