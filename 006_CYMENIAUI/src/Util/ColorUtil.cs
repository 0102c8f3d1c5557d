/*
 * Converts a Xamarin.Forms color with 0–1 channels to OxyPlot's 0–255 bytes; for example, 0.5
 * becomes 127.
 */
using OxyPlot;
using Xamarin.Forms;

namespace CYMENIA.UI.Util
{
    public static class ColorUtil
    {
        public static OxyColor ToOxyColor(this Color color)
        {
            return OxyColor.FromArgb((byte) (color.A * 255), (byte) (color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
        }
    }
}
