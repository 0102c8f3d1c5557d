/*
 * Holds a colour as four byte channels, built from separate bytes or a packed ARGB integer.
 * AddLuminosity shifts lightness by round-tripping through HSL: ConvertToHsl maps unit-range
 * channels to hue, saturation and lightness, and ConvertToRgb maps back, clamping each channel to
 * 0–1. Alpha passes through unchanged.
 */
using System;

using CYMENIA.Common.Util;
using CYMENIA.PDF;


namespace CYMENIA.Common.Plot
{
    public struct RGBAColor
    {
        public RGBAColor (byte red, byte green, byte blue, byte alpha = 255)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public byte Alpha { get; set; }

        public static RGBAColor FromRgb(byte red, byte green, byte blue)
        {
            return new RGBAColor(red, green, blue);
        }
        public static RGBAColor FromRgba(byte red, byte green, byte blue, byte alpha)
        {
            return new RGBAColor(red, green, blue, alpha);
        }
        public static RGBAColor FromArgb(byte alpha, byte red, byte green, byte blue)
        {
            return new RGBAColor(red, green, blue, alpha);
        }
        public static RGBAColor FromUint(uint argb)
        {
            // Alpha is the top byte and blue the lowest; each cast keeps only the low eight bits,
            // so 0x80FF0000 gives alpha 128, red 255, green 0, blue 0.
            byte alpha = (byte)(argb >> 24);
            byte red = (byte)(argb >> 16);
            byte green = (byte)(argb >> 8);
            byte blue = (byte)(argb);

            return FromArgb(alpha, red, green, blue);
        }

        public RGBAColor AddLuminosity(double delta)
        {
            ConvertToHsl(Red / 255f, Green / 255f, Blue / 255f, out float h, out float s, out float l);
            // Delta is on the 0–1 lightness scale and is clamped only per channel inside
            // ConvertToRgb. Example: pure red (h 1, s 1, l 0.5) with delta 0.25 gives l 0.75 and
            // channels 1, 0.5, 0.5, which the truncating casts turn into (255, 127, 127).
            ConvertToRgb(h, s, l + (float)delta, out float r, out float g, out float b);
            return new RGBAColor((byte)(r * 255), (byte)(g * 255), (byte)(b * 255), Alpha);
        }

        public PdfColor ToPdfColor()
        {
            return PdfColor.FromArgb(Alpha, Red, Green, Blue);
        }

        private static void ConvertToRgb(float hue, float saturation, float luminosity, out float r, out float g, out float b)
        {
            // Only lightness exactly 0 returns black early; a negative lightness falls through and
            // is clamped to 0 at the end.
            if (luminosity == 0)
            {
                r = g = b = 0;
                return;
            }

            if (saturation == 0)
            {
                r = g = b = MathUtil.Clamp(0.0f, luminosity, 1.0f);
                return;
            }
            // temp2 is the highest channel value and temp1 the lowest; full saturation at
            // lightness 0.5 gives 1 and 0.
            float temp2 = luminosity <= 0.5
                ? luminosity * (1 + saturation)
                : luminosity + saturation - luminosity * saturation;
            float temp1 = 2 * luminosity - temp2;

            float[] temprgb = new[]
                      {
                          hue + (1f / 3f),
                          hue,
                          hue - (1f / 3f)
                      };
            var rgb = new float[3];
            // Each channel samples the hue one third apart, wrapped once into 0–1, then follows a
            // ramp: rising from temp1 below 1/6, flat at temp2 up to 1/2, falling back by 2/3, and
            // temp1 beyond.
            for (int i = 0; i < 3; i++)
            {
                if (temprgb[i] < 0)
                    temprgb[i]++;
                if (temprgb[i] > 1)
                    temprgb[i]--;

                if (6.0 * temprgb[i] < 1.0)
                    rgb[i] = temp1 + (temp2 - temp1) * temprgb[i] * 6;
                else if (2.0 * temprgb[i] < 1.0)
                    rgb[i] = temp2;
                else if (3.0 * temprgb[i] < 2.0)
                    rgb[i] = temp1 + (temp2 - temp1) * ((2.0f / 3.0f) - temprgb[i]) * 6;
                else
                    rgb[i] = temp1;
            }

            r = MathUtil.Clamp(0.0f, rgb[0], 1.0f);
            g = MathUtil.Clamp(0.0f, rgb[1], 1.0f);
            b = MathUtil.Clamp(0.0f, rgb[2], 1.0f);
        }

        private static void ConvertToHsl(float r, float g, float b, out float h, out float s, out float l)
        {
            float max = Math.Max(r, g);
            max = Math.Max(max, b);

            float min = Math.Min(r, g);
            min = Math.Min(min, b);

            l = (min + max) / 2;
            // Black leaves hue and saturation undefined, so all three are reported as 0.
            if (l <= 0)
            {
                h = s = l = 0;
                return;
            }
            float delta = max - min;
            // Saturation divides the channel spread by max+min when lightness is at most 0.5, else
            // by 2−max−min; zero spread is a grey, reported with hue 0.
            s = delta;
            if (s > 0)
                s /= l <= 0.5f ? (max + min) : (2 - max - min);
            else
            {
                h = 0;
                s = 0;
                return;
            }

            float dr = (max - r) / delta;
            float dg = (max - g) / delta;
            float db = (max - b) / delta;

            // Hue is first computed on a 0–6 scale by which channel is largest, then divided by 6;
            // pure red yields 6/6 = 1, which ConvertToRgb's wrapping treats like 0.
            if (r == max)
                h = (g == min ? 5 + db : 1 - dg);
            else if (g == max)
                h = (b == min ? 1 + dr : 3 - db);
            else
            {
                h = (r == min ? 3 + dg : 5 - dr);
            }
            h /= 6;
        }
    }
}
