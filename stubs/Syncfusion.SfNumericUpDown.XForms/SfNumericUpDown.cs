// Stand-in for Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown: a numeric value kept between Minimum and Maximum, shown through its Content.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    /// <summary>
    /// Draws no entry or spin buttons, unlike Syncfusion's control, which renders them itself.
    /// </summary>
    public class SfNumericUpDown : ContentView
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).CoerceValue());

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).CoerceValue());

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(SfNumericUpDown), 0.0, BindingMode.TwoWay,
                coerceValue: (b, v) => ((SfNumericUpDown)b).Clamp((double)v));

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        double Clamp(double value)
        {
            if (double.IsNaN(value))
                return Math.Max(Minimum, Math.Min(Maximum, 0.0));
            if (value > Maximum)
                value = Maximum;
            if (value < Minimum)
                value = Minimum;
            return value;
        }

        void CoerceValue()
        {
            var clamped = Clamp(Value);
            if (!clamped.Equals(Value))
                Value = clamped;
        }
    }
}
