/*
 * Entry for a nullable float that keeps its text and NumericValue in step both ways. When the
 * control loses focus, the text is parsed through INumberParserService, rounded to
 * NumericDecimals, clamped to the optional limits, stored and then reformatted. Any change to
 * NumericValue or NumericDecimals rewrites the text. _lastTextValue remembers the text the control
 * last wrote itself, so text the user has not edited is not parsed again.
 */
using System;
using System.Globalization;
using CYMENIA.Common.Util;
using CYMENIA.Services;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    public class NumericEntry : Entry
    {
        private string _lastTextValue;

        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
            Unfocused += OnUnfocused;
        }

        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            // The read is queued on the main thread and skipped if focus has come back by the time
            // it runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!IsFocused)
                {
                    ReadTextEntryValue();
                }
            });
        }

        /// <summary>
        /// Binds two ways by default, so a value parsed from the text flows back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty NumericValueProperty =
            BindableProperty.Create("NumericValue", typeof(float?), typeof(NumericEntry), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((NumericEntry)bindable).UpdateTextEntryValue();
            });

        public static readonly BindableProperty NumericDecimalsProperty =
            BindableProperty.Create("NumericDecimals", typeof(int), typeof(NumericEntry), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((NumericEntry)bindable).UpdateTextEntryValue();
            });

        /// <summary>
        /// The limits are applied only at the next text read; changing them neither re-clamps nor
        /// reformats the current value.
        /// </summary>
        public static readonly BindableProperty NumericMaxValueProperty =
            BindableProperty.Create(nameof(NumericMaxValue), typeof(float?), typeof(NumericEntry), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // do nothing
            });

        public static readonly BindableProperty NumericMinValueProperty =
            BindableProperty.Create(nameof(NumericMinValue), typeof(float?), typeof(NumericEntry), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // do nothing
            });

        public float? NumericValue
        {
            get { return (float?)GetValue(NumericValueProperty); }
            set { SetValue(NumericValueProperty, value); }
        }

        public int NumericDecimals
        {
            get { return (int)GetValue(NumericDecimalsProperty); }
            set { SetValue(NumericDecimalsProperty, value);  }
        }

        public float? NumericMaxValue
        {
            get { return (float?)GetValue(NumericMaxValueProperty); }
            set { SetValue(NumericMaxValueProperty, value); }
        }

        public float? NumericMinValue
        {
            get { return (float?)GetValue(NumericMinValueProperty); }
            set { SetValue(NumericMinValueProperty, value); }
        }

        private void ReadTextEntryValue()
        {
            var culture = CultureInfo.CurrentCulture;
            var entryValue = this.Text ?? string.Empty;

            // Text equal to what UpdateTextEntryValue last wrote has not been edited, so there is
            // nothing to parse.
            if (_lastTextValue != null && entryValue != null)
            {
                if (_lastTextValue == entryValue)
                {
                    return;
                }
            }

            float value;

            if (DefaultServiceLocator.Get<INumberParserService>().TryParse(entryValue, out value))
            {
                int decimals = this.NumericDecimals;
                // Example: 3.456 with 2 decimals gives 3.46. With 0 or fewer decimals the cast
                // truncates toward zero, so 3.9 gives 3 and -2.7 gives -2.
                float v = decimals > 0 ? (float)Math.Round(value, decimals) : (int)value;

                // Clamping follows rounding; for example, with a minimum of 10, a typed 4 is
                // stored as 10.
                if (this.NumericMinValue != null)
                {
                    if (v < this.NumericMinValue)
                        v = this.NumericMinValue ?? 0;
                }

                if (this.NumericMaxValue != null)
                {
                    if (v > this.NumericMaxValue)
                        v = this.NumericMaxValue ?? 0;
                }

                // A null NumericValue is always replaced, so typing 0 into an empty box stores 0.
                if (NumericValue == null || !MathUtil.FloatEquals(v, NumericValue.Value))
                {
                    NumericValue = v;
                }
            }

            // Runs even when parsing fails, so invalid text is replaced by the current value's
            // text, or emptied when the value is null.
            UpdateTextEntryValue();
        }

        private void UpdateTextEntryValue()
        {
            string text = this.Text;

            if (NumericValue != null)
            {
                text = DefaultServiceLocator.Get<INumberParserService>().ToString(NumericValue.Value, NumericDecimals);
            }
            else
            {
                text = string.Empty;
            }

            // Recorded before Text is set, so the text just written counts as unedited at the next
            // read.
            this._lastTextValue = text;
            this.Text = text;
        }
    }
}
