/*
 * Displays a header, a value and a units label inside a grid, and keeps each label's font size
 * fitted to the space that label gets. OnSizeAllocated does the fitting whenever a label's floored
 * size moves by more than one unit. The value font is also refitted as soon as the value text
 * grows or turns blank. ChangeLayoutOrientation sets where each label sits in the grid, and it
 * runs at construction, on every LayoutOrientationEvent message and whenever the units text
 * changes. The hasUnit flag carries whether a unit is present from the units callback to the
 * layout code, where it decides whether the header or the value spans two rows.
 */
using System;
using CYMENIA.Core.Message;
using CYMENIA.UI.Orientation;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Size = Xamarin.Forms.Size;

namespace CYMENIA.UI.Controls.Databoard
{
    public partial class DataboardTileLabelView :  DataboardTileView
    {
        public static readonly BindableProperty HeaderFontSizeProperty = BindablePropertyHelper.Create<DataboardTileLabelView, double>(nameof(HeaderFontSize), 24);
        public static readonly BindableProperty ValueFontSizeProperty = BindablePropertyHelper.Create<DataboardTileLabelView, double>(nameof(ValueFontSize), 32);
        public static readonly BindableProperty UnitsFontSizeProperty = BindablePropertyHelper.Create<DataboardTileLabelView, double>(nameof(UnitsFontSize), 24);
        public static readonly BindableProperty HeaderTextProperty = BindablePropertyHelper.Create<DataboardTileLabelView, string>(nameof(HeaderText), "");
        /// <summary>
        /// The value starts as "--", and its change callback may refit the value font without
        /// waiting for a new layout pass.
        /// </summary>
        public static readonly BindableProperty ValueTextProperty = BindablePropertyHelper.Create<DataboardTileLabelView, string>(nameof(ValueText), "--", propertyChanged: OnValueTextChanged);
        /// <summary>
        /// Changing the units text updates hasUnit and reruns the grid layout, so a tile that gains
        /// or loses its unit reflows at once.
        /// </summary>
        public static readonly BindableProperty UnitsTextProperty = BindablePropertyHelper.Create<DataboardTileLabelView, string>(nameof(UnitsText), "", propertyChanged: OnUnitsTextChanged);
        public static readonly BindableProperty ValueTextColorProperty = BindablePropertyHelper.Create<DataboardTileLabelView, Color>(nameof(ValueTextColor), Color.Black);
        public static readonly BindableProperty LabelTextColorProperty = BindablePropertyHelper.Create<DataboardTileLabelView, Color>(nameof(LabelTextColor), Color.Black);
        public static readonly BindableProperty UnitsVisibleProperty = BindablePropertyHelper.Create<DataboardTileLabelView, bool>(nameof(UnitsVisible), true);
        public static readonly BindableProperty IsSessionActiveProperty = BindablePropertyHelper.Create<DataboardTileLabelView, bool>(nameof(IsSessionActive), false);

        /// <summary>
        /// Margins passed to GetOptimalFontSize along with each label's bounds; all three are 20
        /// wide and 0 high.
        /// </summary>
        private static readonly Size HeaderMargin = new Size(20, 0);
        private static readonly Size ValueMargin = new Size(20, 0);
        private static readonly Size UnitsMargin = new Size(20, 0);

        /// <summary>
        /// Floored label sizes from the last font fit. They start at the default 0 by 0, so a label
        /// gets its first fit once its floored width or height exceeds 1.
        /// </summary>
        private Size _lastHeaderSize ;
        private Size _lastValueSize ;
        private Size _lastUnitsSize ;

        /// <summary>
        /// True when UnitsText is non-empty; the layout uses it to choose between one and two row
        /// spans for the header (landscape) or the value (portrait).
        /// </summary>
        private bool hasUnit;

        public DataboardTileLabelView()
        {
            InitializeComponent();

            // Pointing each element's BindingContext at the control makes the XAML bindings read
            // this view's bindable properties rather than an inherited context.
            MainGridObject.BindingContext = this;
            HeaderLabel.BindingContext = this;
            UnitsLabel.BindingContext = this;
            ValueLabel.BindingContext = this;

            // Lays out the grid again whenever a layout orientation message is published; the
            // control itself is the subscriber.
            MessageHelper.Subscribe<LayoutOrientationEvent>(this, (sender, e) =>
            {
                ChangeLayoutOrientation();
            });

            // Applies the current orientation once, so the first layout doesn't wait for a
            // message.
            ChangeLayoutOrientation();
        }

        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }

        public double ValueFontSize
        {
            get => (double)GetValue(ValueFontSizeProperty);
            set => SetValue(ValueFontSizeProperty, value);
        }

        public double UnitsFontSize
        {
            get => (double)GetValue(UnitsFontSizeProperty);
            set => SetValue(UnitsFontSizeProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public string ValueText
        {
            get => (string)GetValue(ValueTextProperty);
            set => SetValue(ValueTextProperty, value);
        }

        public string UnitsText
        {
            get => (string)GetValue(UnitsTextProperty);
            set => SetValue(UnitsTextProperty, value);
        }

        public Color ValueTextColor
        {
            get => (Color)GetValue(ValueTextColorProperty);
            set => SetValue(ValueTextColorProperty, value);
        }

        public Color LabelTextColor
        {
            get => (Color)GetValue(LabelTextColorProperty);
            set => SetValue(LabelTextColorProperty, value);
        }

        public bool UnitsVisible
        {
            get => (bool)GetValue(UnitsVisibleProperty);
            set => SetValue(UnitsVisibleProperty, value);
        }

        public bool IsSessionActive
        {
            get => (bool)GetValue(IsSessionActiveProperty);
            set => SetValue(IsSessionActiveProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips fitting while the value or units label isn't available.
            if (UnitsLabel == null || ValueLabel == null || UnitsLabel == null)
            {
                return;
            }

            // Sizes are floored before comparison so fractional layout jitter doesn't count as a
            // change.
            var headerSize = new Size(Math.Floor(HeaderLabel.Width), Math.Floor(HeaderLabel.Height));
            var valueSize = new Size(Math.Floor(ValueLabel.Width), Math.Floor(ValueLabel.Height));
            var unitsSize = new Size( Math.Floor(UnitsLabel.Width), Math.Floor(UnitsLabel.Height));

            // Each label is refitted on its own, and only when its floored size differs from its
            // last fitted size by more than 1 in width or height. For example, a stored 200 by 40
            // against a new 201 by 40 counts as unchanged and keeps the current font size.
            if (IsSizeEqual(_lastHeaderSize, headerSize) == false)
            {
                _lastHeaderSize = headerSize;
                HeaderFontSize = GetOptimalFontSize(HeaderText, HeaderLabel.Width, HeaderLabel.Height, HeaderMargin );
            }

            if (IsSizeEqual(_lastValueSize, valueSize) == false)
            {
                _lastValueSize = valueSize;
                ValueFontSize = GetOptimalFontSize(ValueText, ValueLabel.Width, ValueLabel.Height, ValueMargin);
            }

            if (IsSizeEqual(_lastUnitsSize, unitsSize) == false)
            {
                _lastUnitsSize = unitsSize;
                UnitsFontSize = GetOptimalFontSize(UnitsText, UnitsLabel.Width, UnitsLabel.Height, UnitsMargin);
            }
        }

        private bool IsSizeEqual(Size a, Size b)
        {
            // Tolerance of one unit per dimension: 100 against 101 is equal, 100 against 102 is
            // not.
            return (Math.Abs(a.Width -b.Width) <= 1) && (Math.Abs(a.Height - b.Height) <= 1);
        }

        private static void OnValueTextChanged(DataboardTileLabelView bindable, string oldValue, string newValue)
        {
            if (bindable.ValueLabel != null)
            {
              // Refits only when either text is blank or the new text is longer, using the label's
              // current width and height. For example, "123" becoming "99" keeps the current size,
              // while "99" becoming "100" refits.
              if(string.IsNullOrWhiteSpace(oldValue) || string.IsNullOrWhiteSpace(newValue) || (oldValue.Length < newValue.Length))
                {
                    bindable.ValueFontSize = GetOptimalFontSize(newValue, bindable.ValueLabel.Width, bindable.ValueLabel.Height, ValueMargin);
                }
            }
        }

        private static void OnUnitsTextChanged(DataboardTileLabelView bindable, string oldValue, string newValue)
        {
            if(bindable == null)
            {
                return;
            }


           // Only null or empty counts as no unit; a whitespace-only string still counts as a
           // unit.
           bindable.hasUnit = string.IsNullOrEmpty(newValue) == false;

            bindable.ChangeLayoutOrientation();

        }

        private void ChangeLayoutOrientation()
        {
            // The orientation comes from the service locator; without a registered manager, or
            // before the header label exists, the grid is left unchanged.
            LayoutOrientationManager orientationManager = DefaultServiceLocator.Get<LayoutOrientationManager>();
            if(orientationManager== null)
            {
                return;
            }

            if (HeaderLabel == null)
            {
                return;
            }

         // Landscape puts the header in column 0 and the value in column 1, both starting at row
         // 1. The header takes rows 1 and 2 only when there is no unit, while the value always
         // spans both.
         if(orientationManager.CurrentLayoutOrientation == LayoutOrientation.Landscape)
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


                //ValueLabel        
                Grid.SetColumn(ValueLabel, 1);
                Grid.SetColumnSpan(ValueLabel, 1);
                Grid.SetRow(ValueLabel, 1);
                Grid.SetRowSpan(ValueLabel, 2);

                //UnitsLabel
                Grid.SetColumnSpan(UnitsLabel, 1);

                // In landscape the headerRow definition sizes to its content, instead of the
                // 2-star share it gets in portrait.
                headerRow.Height = GridLength.Auto;

            }
            else
            {
                //HeaderLabel
                Grid.SetColumn(HeaderLabel, 0);
                // Portrait stacks the labels: the header spans both columns in row 0, and the
                // value spans both columns from row 1, over two rows when there is no unit.
                Grid.SetColumnSpan(HeaderLabel, 2);
                Grid.SetRow(HeaderLabel, 0);
                Grid.SetRowSpan(HeaderLabel, 1);

                //ValueLabel        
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

                //UnitsLabel
                Grid.SetColumnSpan(UnitsLabel, 2);

                headerRow.Height = new GridLength(2, GridUnitType.Star);
            }
        }
    }
}
