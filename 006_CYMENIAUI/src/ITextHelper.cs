/*
 * Measures the size a text needs at a width, font size and optional font.
 */
using Xamarin.Forms;

namespace CYMENIA.UI
{
	public interface ITextHelper
	{
		Size MeasureTextSize(string text, double width, double fontSize, string fontName = null);
	}
}
