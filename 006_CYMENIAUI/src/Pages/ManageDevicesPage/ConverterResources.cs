using System;
using System.Globalization;
using System.Linq;
using CYMENIA.IO.Devices;
using Xamarin.Forms;

namespace CYMENIA.UI.Converters
{
    /// <summary>
    /// Shared converter instances for code and XAML.
    /// </summary>
    public static class ConverterResources
    {
        public static readonly IValueConverter DeviceServiceIconConverter = new DeviceServiceIconConverter();
    }

    /// <summary>
    /// Icon image file of a device service handler, named after the handler: "Heart Rate" gives
    /// "icon_heart_rate.png". Anything that is not a handler gives an empty path (no icon).
    /// </summary>
    public class DeviceServiceIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = (value as IDeviceServiceHandler)?.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            var chars = name.Trim().ToLowerInvariant().Select(x => char.IsLetterOrDigit(x) ? x : '_').ToArray();
            return $"icon_{new string(chars)}.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
