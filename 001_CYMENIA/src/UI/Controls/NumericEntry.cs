/*
 * Entry that keeps a nullable float, NumericValue, in sync with its text. When focus leaves, the
 * text is parsed in the current culture with group separators removed, then rounded or truncated,
 * clamped to the optional minimum and maximum, and stored. Whenever the value or the decimal count
 * changes, the text is rewritten from the value. The last text written is remembered so that text
 * the control formatted itself is not parsed again.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CYMENIA.Common.Util;

namespace CYMENIA.UI.Controls
{
    public class NumericEntry : Entry
    {
        /// <summary>
        /// Two-way binding, so a value parsed from the text flows back to the source; each change
        /// rewrites the text.
        /// </summary>
        public static readonly BindableProperty NumericValueProperty = BindableProperty.Create(nameof(NumericValue),
            typeof(float?), typeof(NumericEntry), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((NumericEntry)bindable).UpdateTextEntryValue();
            });

        public float? NumericValue
        {
            get => (float?)GetValue(NumericValueProperty);
            set => SetValue(NumericValueProperty, value);
        }

        public static readonly BindableProperty NumericDecimalsProperty = BindableProperty.Create(nameof(NumericDecimals),
            typeof(int), typeof(NumericEntry), null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((NumericEntry)bindable).UpdateTextEntryValue();
            });

        public int NumericDecimals
        {
            get => (int)GetValue(NumericDecimalsProperty);
            set => SetValue(NumericDecimalsProperty, value);
        }

        /// <summary>
        /// The minimum and maximum have empty change handlers, so changing them does not re-clamp
        /// the current value; they apply at the next parse of the text.
        /// </summary>
        public static readonly BindableProperty NumericMaxValueProperty = BindableProperty.Create(nameof(NumericMaxValue),
            typeof(float?), typeof(NumericEntry), null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        public float? NumericMaxValue
        {
            get => (float?)GetValue(NumericMaxValueProperty);
            set => SetValue(NumericMaxValueProperty, value);
        }

        // Bindable property for the minimum value of the entry
        public static readonly BindableProperty NumericMinValueProperty = BindableProperty.Create(nameof(NumericMinValue),
            typeof(float?), typeof(NumericEntry), null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        public float? NumericMinValue
        {
            get => (float?)GetValue(NumericMinValueProperty);
            set => SetValue(NumericMinValueProperty, value);
        }

        // last value for the text entry
        private string _lastTextValue;

        /// <summary>
        /// Text is only parsed when focus leaves, not on each keystroke.
        /// </summary>
        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
            Unfocused += OnUnfocused;
        }

        /// <summary>
        /// Parsing is queued on the main thread and rechecks IsFocused when it runs, so a focus
        /// loss that is immediately followed by a refocus does nothing.
        /// </summary>
        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            // wrap in a device begin invoke call, this makes the update more reliable for ios
            Device.BeginInvokeOnMainThread(() =>
            {
                // ignore this event if we are focused again (eg. iOS fires trasition away as 2 separate events)
                if (IsFocused)
                    return;

                ReadTextEntryValue();
            });
        }

        private void ReadTextEntryValue()
        {
            var culture = CultureInfo.CurrentCulture;
            var text = Text ?? string.Empty;
            // Skips parsing when the text is exactly what UpdateTextEntryValue last wrote, which
            // is the case when the user did not edit it.
            if (_lastTextValue != null && text != null && _lastTextValue == text)
                return;

            // make sure number group separator is removed
            text = text.Replace(culture.NumberFormat.NumberGroupSeparator, string.Empty);

            // parse the current text
            if (float.TryParse(text, NumberStyles.Number, culture, out var val))
            {
                // round to desired decimals
                var decimals = NumericDecimals;
                // With decimals above zero the value is rounded, e.g. 3.456 at 2 decimals gives
                // 3.46; otherwise the int cast truncates toward zero, e.g. 3.7 gives 3 and -3.7
                // gives -3.
                var newVal = decimals > 0 ? (float)Math.Round(val, decimals) : (int)val;
                // The minimum is applied before the maximum, so if the minimum exceeds the maximum
                // the result ends at the maximum.
                if (NumericMinValue.HasValue)
                {
                    if (newVal < NumericMinValue.GetValueOrDefault())
                    {
                        newVal = NumericMinValue.GetValueOrDefault();
                    }
                }
                if (NumericMaxValue.HasValue)
                {
                    if (newVal > NumericMaxValue.GetValueOrDefault())
                    {
                        newVal = NumericMaxValue.GetValueOrDefault();
                    }
                }
                // update the bindable value, the the last text
                if (!NumericValue.HasValue || !MathUtil.FloatEquals(newVal, NumericValue.GetValueOrDefault()))
                {
                    // Assigning only when the value differs avoids a redundant binding update; the
                    // assignment itself triggers UpdateTextEntryValue through the property-changed
                    // handler.
                    NumericValue = newVal;
                }
            }

            // The text is always reformatted, so unparsable input is replaced by the current
            // value's text, or emptied when there is no value.
            UpdateTextEntryValue();
        }

        /// <summary>
        /// With zero or fewer decimals the value is floored, e.g. -3.5 becomes "-4"; otherwise the
        /// "N" format adds group separators, which ReadTextEntryValue strips again before parsing.
        /// </summary>
        private void UpdateTextEntryValue()
        {
            var text = Text;
            if (NumericValue.HasValue)
            {
                if (NumericDecimals <= 0)
                {
                    text = ((int)Math.Floor(NumericValue.Value)).ToString();
                }
                else
                {
                    var value = NumericValue.Value;
                    text = value.ToString("N" + NumericDecimals, CultureInfo.DefaultThreadCurrentCulture);
                }
            }
            else
            {
                text = string.Empty;
            }

            // Recorded before Text is set so the next ReadTextEntryValue can recognize this text
            // as the control's own output.
            _lastTextValue = text;
            Text = text;
        }
    }
}
