/*
 * Converts a Xamarin.Forms color, whose channels run from 0 to 1, into OxyPlot byte channels. For
 * example, 0.5 × 255 truncates to 127.
 */
using Xamarin.Forms;
using OxyPlot;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Util {
    public static class ColorUtil {
        public static OxyColor ToOxyColor(this Color color) {
            return OxyColor.FromArgb(
                    (byte)(color.A * 255),
                    (byte)(color.R * 255),
                    (byte)(color.G * 255),
                    (byte)(color.B * 255));
        }
    }
}
