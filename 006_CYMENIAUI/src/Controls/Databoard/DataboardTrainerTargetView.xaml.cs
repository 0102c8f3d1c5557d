/*
 * A dashboard tile that shows a header, a value and units, and lets the user tap it to enter a new
 * trainer target. Its texts, font sizes, colors and flags are bindable properties, and the labels
 * bind to the control itself. When the tile is laid out, each label's font is refit only if its
 * floored size moved by more than one unit; value text changes can refit the value font between
 * layouts. A tap with a TrainerTargetDataboardTileViewModel context prompts for a number and
 * passes it to SetTargetPowerAsync, while orientation messages and units changes both call
 * ChangeLayoutOrientation.
 */
using System;
using Xamarin.Forms;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Orientation;
using CYMENIA.Util;
using Humanizer;
using CYMENIA.Core.Message;
using CYMENIA.UI.Pages.RecordPage.Trainers;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls.Databoard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataboardTrainerTargetView : DataboardTileView
    {
        /// <summary>
        /// These font sizes (24, 32, 24) are defaults that hold until OnSizeAllocated or
        /// OnValueTextChanged assigns a fitted size.
        /// </summary>
        public static readonly BindableProperty HeaderFontSizeProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, double>(nameof(DataboardTrainerTargetView.HeaderFontSize), 24d, BindingMode.OneWay);
        public static readonly BindableProperty ValueFontSizeProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, double>(nameof(DataboardTrainerTargetView.ValueFontSize), 32d, BindingMode.OneWay);
        public static readonly BindableProperty UnitsFontSizeProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, double>(nameof(DataboardTrainerTargetView.UnitsFontSize), 24d, BindingMode.OneWay);
        public static readonly BindableProperty HeaderTextProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, string>(nameof(DataboardTrainerTargetView.HeaderText), "", BindingMode.OneWay);
        /// <summary>
        /// The value shows "--" until set, and each change may refit the value font.
        /// </summary>
        public static readonly BindableProperty ValueTextProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, string>(nameof(DataboardTrainerTargetView.ValueText), "--", BindingMode.OneWay, propertyChanged: OnValueTextChanged);
        /// <summary>
        /// Each units change updates hasUnit and then calls ChangeLayoutOrientation.
        /// </summary>
        public static readonly BindableProperty UnitsTextProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, string>(nameof(DataboardTrainerTargetView.UnitsText), "", BindingMode.OneWay, propertyChanged: OnUnitsTextChanged);
        public static readonly BindableProperty ValueTextColorProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, Color>(nameof(DataboardTrainerTargetView.ValueTextColor), Color.Black, BindingMode.OneWay);
        public static readonly BindableProperty LabelTextColorProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, Color>(nameof(DataboardTrainerTargetView.LabelTextColor), Color.Black, BindingMode.OneWay);
        public static readonly BindableProperty UnitsVisibleProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, bool>(nameof(DataboardTrainerTargetView.UnitsVisible), true, BindingMode.OneWay);

        public static readonly BindableProperty IsSessionActiveProperty = BindablePropertyHelper.Create<DataboardTrainerTargetView, bool>(nameof(DataboardTrainerTargetView.IsSessionActive), false, BindingMode.OneWay);


        /// <summary>
        /// Each margin is passed with its label's bounds to GetOptimalFontSize when that label's
        /// font is fitted.
        /// </summary>
        private static readonly Size HeaderMargin = new Size(20, 0);
        private static readonly Size ValueMargin = new Size(20, 0);
        private static readonly Size UnitsMargin = new Size(20, 0);

        /// <summary>
        /// Floored label sizes from the last fit; they start at zero, so a label still 0 or 1 unit
        /// in each dimension is never refit.
        /// </summary>
        private Size _lastHeaderSize;
        private Size _lastValueSize;
        private Size _lastUnitsSize;

        /// <summary>
        /// True when UnitsText is neither null nor empty; set in OnUnitsTextChanged.
        /// </summary>
        private bool hasUnit = false;

        public DataboardTrainerTargetView()
        {
            this.InitializeComponent();

            // The grid and labels get this control as their context so their bindings read the
            // properties above, while the tile's own BindingContext stays the one OnTappedAsync
            // inspects.
            this.MainGridObject.BindingContext = this;
            this.HeaderLabel.BindingContext = this;
            this.UnitsLabel.BindingContext = this;
            this.ValueLabel.BindingContext = this;

            // Runs ChangeLayoutOrientation again on every LayoutOrientationEvent message, with
            // this control as the subscriber.
            MessageHelper.Subscribe<LayoutOrientationEvent>(this, (sender, args) =>
            {
                ChangeLayoutOrientation();
            });

            // Runs once here so the initial state does not wait for the first message.
            ChangeLayoutOrientation();

            // The recognizer sits on the whole tile, so a tap anywhere opens the target prompt.
            var tergetTapGestureRecognizer = new TapGestureRecognizer();
            tergetTapGestureRecognizer.Tapped += OnTappedAsync;
            GestureRecognizers.Add(tergetTapGestureRecognizer);
        }

        public double HeaderFontSize
        {
            get { return (double)GetValue(HeaderFontSizeProperty); }
            set { SetValue(HeaderFontSizeProperty, value); }
        }

        public double ValueFontSize
        {
            get { return (double)GetValue(ValueFontSizeProperty); }
            set { SetValue(ValueFontSizeProperty, value); }
        }

        public double UnitsFontSize
        {
            get { return (double)GetValue(UnitsFontSizeProperty); }
            set { SetValue(UnitsFontSizeProperty, value); }
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public string ValueText
        {
            get { return (string)GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        public string UnitsText
        {
            get { return (string)GetValue(UnitsTextProperty); }
            set { SetValue(UnitsTextProperty, value); }
        }

        public Color ValueTextColor
        {
            get { return (Color)GetValue(ValueTextColorProperty); }
            set { SetValue(ValueTextColorProperty, value); }
        }

        public Color LabelTextColor
        {
            get { return (Color)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }

        public bool UnitsVisible
        {
            get { return (bool)GetValue(UnitsVisibleProperty); }
            set { SetValue(UnitsVisibleProperty, value); }
        }

        public bool IsSessionActive
        {
            get { return (bool)GetValue(IsSessionActiveProperty); }
            set { SetValue(IsSessionActiveProperty, value); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout can run before the named labels exist; fitting is skipped until then.
            if (UnitsLabel == null || ValueLabel == null || UnitsLabel == null)
                return;

            // Sizes are floored and then compared with a one-unit tolerance: a label going from
            // 100.4 to 100.9 wide stays 100 and is not refit, while 102.0 differs by 2 and
            // triggers a refit using the unfloored Width and Height.
            var headerSize = new Size(Math.Floor(HeaderLabel.Width), Math.Floor(HeaderLabel.Height));
            var valueSize = new Size(Math.Floor(ValueLabel.Width), Math.Floor(ValueLabel.Height));
            var unitsSize = new Size(Math.Floor(UnitsLabel.Width), Math.Floor(UnitsLabel.Height));

            if (!IsSizeEqual(_lastHeaderSize, headerSize))
            {
                this._lastHeaderSize = headerSize;
                this.HeaderFontSize = GetOptimalFontSize(HeaderText, HeaderLabel.Width, HeaderLabel.Height, HeaderMargin);
            }

            if (!IsSizeEqual(_lastValueSize, valueSize))
            {
                _lastValueSize = valueSize;
                this.ValueFontSize = GetOptimalFontSize(ValueText, ValueLabel.Width, ValueLabel.Height, ValueMargin);
            }

            if (!IsSizeEqual(_lastUnitsSize, unitsSize))
            {
                _lastUnitsSize = unitsSize;
                this.UnitsFontSize = GetOptimalFontSize(UnitsText, UnitsLabel.Width, UnitsLabel.Height, UnitsMargin);
            }
        }

        /// <summary>
        /// Equal only when both width and height differ by at most 1, inclusive.
        /// </summary>
        private bool IsSizeEqual(Size a, Size b)
        {
            return Math.Abs(a.Width - b.Width) <= 1 && Math.Abs(a.Height - b.Height) <= 1;
        }

        private static void OnValueTextChanged(DataboardTrainerTargetView bindable, string oldValue, string newValue)
        {
            if (bindable.ValueLabel != null)
            {
                // Refits only if either text is blank or the new text is longer, so "95" to "120"
                // refits but "120" to "95" keeps the larger font; the blank checks come first, so
                // a null old value never reaches Length.
                if (String.IsNullOrWhiteSpace(oldValue) || String.IsNullOrWhiteSpace(newValue) || oldValue.Length < newValue.Length)
                {
                    bindable.ValueFontSize = GetOptimalFontSize(newValue, bindable.ValueLabel.Width, bindable.ValueLabel.Height, ValueMargin);
                }
            }
        }

        private static void OnUnitsTextChanged(DataboardTrainerTargetView bindable, string oldValue, string newValue)
        {
            // Returns early if there is no view to update.
            if (bindable is null)
                return;

            // Null or empty units set false, and any other text sets true.
            bindable.hasUnit = !string.IsNullOrEmpty(newValue);
            bindable.ChangeLayoutOrientation();
        }

        private void ChangeLayoutOrientation()
        {
            // Reads the current orientation from the LayoutOrientationManager that the service
            // locator resolves.
            var manager = DefaultServiceLocator.Get<LayoutOrientationManager>();

            var orientation = manager.CurrentLayoutOrientation;
        }

        private async void OnTappedAsync(object sender, EventArgs e)
        {
            // The prompt only opens when the tile's context is this view model type and its Model
            // is set; otherwise the tap does nothing.
            if (this.BindingContext is TrainerTargetDataboardTileViewModel viewModel)
            {
                if (viewModel.Model != null)
                {
                    var targetInput = await UIHelper.ShowNumericInputBoxAsync($"Change Trainer Target", $"Enter target value", "OK", "Cancel");

                    // If the input box returns no value, the target is left unchanged.
                    if (targetInput.HasValue)
                    {
                        // The entered number is cast to int before it is passed to the view model.
                        await viewModel.SetTargetPowerAsync((int)targetInput.Value);
                    }
                }
            }
        }
    }
}
