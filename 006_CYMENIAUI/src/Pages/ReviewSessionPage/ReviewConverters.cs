using System;
using System.Globalization;
using Humanizer;
using Humanizer.Localisation;
using Xamarin.Forms;

namespace CYMENIA.UI.Converters
{
    /// <summary>
    /// Shows a value as text, or the given placeholder text when it is null or empty.
    /// </summary>
    public class StringConverter : IValueConverter
    {
        private readonly string _emptyText;

        public StringConverter(string emptyText)
        {
            _emptyText = emptyText;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            return string.IsNullOrEmpty(text) ? _emptyText : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// A duration in words down to seconds, e.g. "1 hour, 5 minutes, 3 seconds".
    /// </summary>
    public class HumanTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan time ? time.Humanize(3, minUnit: TimeUnit.Second) : "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
