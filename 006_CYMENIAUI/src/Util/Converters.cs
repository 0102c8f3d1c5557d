using System;
using System.Globalization;
using CYMENIA.Common.Data.Protocols;
using Xamarin.Forms;

namespace CYMENIA.UI.Util
{
    /// <summary>true to false and back (both directions).</summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>Whether the value is set (not null).</summary>
    public class IsNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A number shown in an entry: the number as text, and typed text back to a number (text that is no number keeps the old value).</summary>
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? string.Empty : System.Convert.ToDouble(value, culture).ToString(culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.TryParse(value as string, NumberStyles.Float, culture, out var number) ? number : (object)BindableProperty.UnsetValue;
        }
    }

    /// <summary>true to a proportional (1*) row or column, false to none (0).</summary>
    public class BoolToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A protocol plan type to the icon the protocol choice shows for it (no protocol: the free-session icon).</summary>
    public class ProtocolIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as ProtocolPlanType? ?? ProtocolPlanType.None)
            {
                case ProtocolPlanType.StepTest: return "icon_test_step.png";
                case ProtocolPlanType.RestingTest: return "icon_test_resting.png";
                case ProtocolPlanType.IntervalTest: return "icon_test_interval.png";
                case ProtocolPlanType.FiveOneFiveTest: return "icon_test_515.png";
                default: return "icon_test_free.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
