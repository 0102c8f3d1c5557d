using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Image drawn in a single tint colour (TintColor; Default keeps the image's own colours).
    /// </summary>
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindablePropertyHelper.Create<TintedImage, Color>(nameof(TintColor), Color.Default, BindingMode.OneWay);

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }
    }
}
