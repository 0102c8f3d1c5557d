/*
 * Turns a bound value into text for display: null becomes an empty string, and anything else
 * becomes its ToString, which for a setting choice is its label. ConvertBack throws, so bindings
 * must be one-way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	public class SelectItemConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}
			return value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
