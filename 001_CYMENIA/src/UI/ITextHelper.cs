/*
 * Measures text; Size is Xamarin.Forms.Size, since System.Numerics defines none.
 */
using System.Numerics;
using Xamarin.Forms;

namespace CYMENIA.UI
{
    public interface ITextHelper
    {
        Size MeasureTextSize (string text, double width, double fontSize, string fontName = null);
    }
}
