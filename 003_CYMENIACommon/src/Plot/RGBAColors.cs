/*
 * Provides shared, read-only colour values for plots: a few built directly from byte channels and
 * a table of named colours decoded from packed ARGB integers by RGBAColor.FromUint. The fields
 * hold structs, so every read returns a copy; changing a copy's channels or calling AddLuminosity
 * on it never alters the shared value.
 */
namespace CYMENIA.Common.Plot
{
    /// <summary>
    /// Static fields are initialised in textual order when the class is first used; each depends
    /// only on RGBAColor factories, so reordering the entries changes no value.
    /// </summary>
    public static class RGBAColors
    {
        /// <summary>
        /// Alpha 255 is passed explicitly though it equals the constructor's default.
        /// White.AddLuminosity(-0.25) takes the grey path (zero saturation, l 1) and yields 191 per
        /// channel.
        /// </summary>
        public static readonly RGBAColor White = new RGBAColor(255, 255, 255, 255);
        /// <summary>
        /// Black.AddLuminosity(0.5) still works: ConvertToHsl reports l 0 and zero saturation, so
        /// the result is a grey with all channels 127.
        /// </summary>
        public static readonly RGBAColor Black = new RGBAColor(0, 0, 0, 255);
        public static readonly RGBAColor VmColor = new RGBAColor(27, 130, 201, 255);
        /// <summary>
        /// FromRgb passes no alpha, so the constructor's default of 255 applies and this background
        /// is opaque like VmColor.
        /// </summary>
        public static readonly RGBAColor VmBackgroundColor = RGBAColor.FromRgb(239, 245, 250);

        /// <summary>
        /// Values are packed as 0xAARRGGBB, so 0xfff0f8ff becomes alpha 255, red 240, green 248,
        /// blue 255. Every FromUint entry except Transparent has 0xff as its top byte and is
        /// therefore opaque.
        /// </summary>
        public static readonly RGBAColor AliceBlue = RGBAColor.FromUint(0xfff0f8ff);
        /// <summary>
        /// Hex literals above int.MaxValue are typed uint in C#, so these bind to FromUint's uint
        /// parameter without a cast.
        /// </summary>
        public static readonly RGBAColor AntiqueWhite = RGBAColor.FromUint(0xfffaebd7);
        /// <summary>
        /// Aqua and Cyan are built from the same packed value, so the two fields hold identical
        /// channels.
        /// </summary>
        public static readonly RGBAColor Aqua = RGBAColor.FromUint(0xff00ffff);
        public static readonly RGBAColor Aquamarine = RGBAColor.FromUint(0xff7fffd4);
        public static readonly RGBAColor Azure = RGBAColor.FromUint(0xfff0ffff);
        public static readonly RGBAColor Beige = RGBAColor.FromUint(0xfff5f5dc);
        public static readonly RGBAColor Bisque = RGBAColor.FromUint(0xffffe4c4);
        public static readonly RGBAColor BlanchedAlmond = RGBAColor.FromUint(0xffffebcd);
        /// <summary>
        /// Trace: 0xff0000ff gives red 0 and green 0 from the middle bytes and blue 255 from the
        /// lowest byte.
        /// </summary>
        public static readonly RGBAColor Blue = RGBAColor.FromUint(0xff0000ff);
        public static readonly RGBAColor BlueViolet = RGBAColor.FromUint(0xff8a2be2);
        public static readonly RGBAColor Brown = RGBAColor.FromUint(0xffa52a2a);
        public static readonly RGBAColor BurlyWood = RGBAColor.FromUint(0xffdeb887);
        public static readonly RGBAColor CadetBlue = RGBAColor.FromUint(0xff5f9ea0);
        public static readonly RGBAColor Chartreuse = RGBAColor.FromUint(0xff7fff00);
        public static readonly RGBAColor Chocolate = RGBAColor.FromUint(0xffd2691e);
        public static readonly RGBAColor Coral = RGBAColor.FromUint(0xffff7f50);
        /// <summary>
        /// Trace: 0xff6495ed decodes to red 100, green 149, blue 237 at full opacity.
        /// </summary>
        public static readonly RGBAColor CornflowerBlue = RGBAColor.FromUint(0xff6495ed);
        public static readonly RGBAColor Cornsilk = RGBAColor.FromUint(0xfffff8dc);
        public static readonly RGBAColor Crimson = RGBAColor.FromUint(0xffdc143c);
        public static readonly RGBAColor Cyan = RGBAColor.FromUint(0xff00ffff);
        public static readonly RGBAColor DarkBlue = RGBAColor.FromUint(0xff00008b);
        public static readonly RGBAColor DarkCyan = RGBAColor.FromUint(0xff008b8b);
        public static readonly RGBAColor DarkGoldenrod = RGBAColor.FromUint(0xffb8860b);
        /// <summary>
        /// DarkGray decodes to 169 per channel, higher than Gray's 128, so DarkGray is the lighter
        /// of the two.
        /// </summary>
        public static readonly RGBAColor DarkGray = RGBAColor.FromUint(0xffa9a9a9);
        public static readonly RGBAColor DarkGreen = RGBAColor.FromUint(0xff006400);
        public static readonly RGBAColor DarkKhaki = RGBAColor.FromUint(0xffbdb76b);
        public static readonly RGBAColor DarkMagenta = RGBAColor.FromUint(0xff8b008b);
        public static readonly RGBAColor DarkOliveGreen = RGBAColor.FromUint(0xff556b2f);
        public static readonly RGBAColor DarkOrange = RGBAColor.FromUint(0xffff8c00);
        public static readonly RGBAColor DarkOrchid = RGBAColor.FromUint(0xff9932cc);
        public static readonly RGBAColor DarkRed = RGBAColor.FromUint(0xff8b0000);
        public static readonly RGBAColor DarkSalmon = RGBAColor.FromUint(0xffe9967a);
        public static readonly RGBAColor DarkSeaGreen = RGBAColor.FromUint(0xff8fbc8b);
        public static readonly RGBAColor DarkSlateBlue = RGBAColor.FromUint(0xff483d8b);
        public static readonly RGBAColor DarkSlateGray = RGBAColor.FromUint(0xff2f4f4f);
        public static readonly RGBAColor DarkTurquoise = RGBAColor.FromUint(0xff00ced1);
        public static readonly RGBAColor DarkViolet = RGBAColor.FromUint(0xff9400d3);
        public static readonly RGBAColor DeepPink = RGBAColor.FromUint(0xffff1493);
        public static readonly RGBAColor DeepSkyBlue = RGBAColor.FromUint(0xff00bfff);
        /// <summary>
        /// DimGray decodes to 105 per channel, darker than both Gray (128) and DarkGray (169).
        /// </summary>
        public static readonly RGBAColor DimGray = RGBAColor.FromUint(0xff696969);
        public static readonly RGBAColor DodgerBlue = RGBAColor.FromUint(0xff1e90ff);
        public static readonly RGBAColor Firebrick = RGBAColor.FromUint(0xffb22222);
        public static readonly RGBAColor FloralWhite = RGBAColor.FromUint(0xfffffaf0);
        public static readonly RGBAColor ForestGreen = RGBAColor.FromUint(0xff228b22);
        /// <summary>
        /// Fuchsia and Magenta share one packed value and so hold identical channels.
        /// </summary>
        public static readonly RGBAColor Fuchsia = RGBAColor.FromUint(0xffff00ff);
        public static readonly RGBAColor Gainsboro = RGBAColor.FromUint(0xffdcdcdc);
        public static readonly RGBAColor GhostWhite = RGBAColor.FromUint(0xfff8f8ff);
        public static readonly RGBAColor Gold = RGBAColor.FromUint(0xffffd700);
        public static readonly RGBAColor Goldenrod = RGBAColor.FromUint(0xffdaa520);
        /// <summary>
        /// Greys have equal channels, so ConvertToHsl gives zero saturation and AddLuminosity takes
        /// ConvertToRgb's grey path: Gray (l about 0.502) with delta 0.2 gives about 0.702 per
        /// channel, roughly 179 after scaling and truncation.
        /// </summary>
        public static readonly RGBAColor Gray = RGBAColor.FromUint(0xff808080);
        public static readonly RGBAColor Green = RGBAColor.FromUint(0xff008000);
        public static readonly RGBAColor GreenYellow = RGBAColor.FromUint(0xffadff2f);
        public static readonly RGBAColor Honeydew = RGBAColor.FromUint(0xfff0fff0);
        public static readonly RGBAColor HotPink = RGBAColor.FromUint(0xffff69b4);
        public static readonly RGBAColor IndianRed = RGBAColor.FromUint(0xffcd5c5c);
        public static readonly RGBAColor Indigo = RGBAColor.FromUint(0xff4b0082);
        public static readonly RGBAColor Ivory = RGBAColor.FromUint(0xfffffff0);
        public static readonly RGBAColor Khaki = RGBAColor.FromUint(0xfff0e68c);
        public static readonly RGBAColor Lavender = RGBAColor.FromUint(0xffe6e6fa);
        public static readonly RGBAColor LavenderBlush = RGBAColor.FromUint(0xfffff0f5);
        public static readonly RGBAColor LawnGreen = RGBAColor.FromUint(0xff7cfc00);
        public static readonly RGBAColor LemonChiffon = RGBAColor.FromUint(0xfffffacd);
        public static readonly RGBAColor LightBlue = RGBAColor.FromUint(0xffadd8e6);
        public static readonly RGBAColor LightCoral = RGBAColor.FromUint(0xfff08080);
        public static readonly RGBAColor LightCyan = RGBAColor.FromUint(0xffe0ffff);
        public static readonly RGBAColor LightGoldenrodYellow = RGBAColor.FromUint(0xfffafad2);
        public static readonly RGBAColor LightGray = RGBAColor.FromUint(0xffd3d3d3);
        public static readonly RGBAColor LightGreen = RGBAColor.FromUint(0xff90ee90);
        public static readonly RGBAColor LightPink = RGBAColor.FromUint(0xffffb6c1);
        public static readonly RGBAColor LightSalmon = RGBAColor.FromUint(0xffffa07a);
        public static readonly RGBAColor LightSeaGreen = RGBAColor.FromUint(0xff20b2aa);
        public static readonly RGBAColor LightSkyBlue = RGBAColor.FromUint(0xff87cefa);
        public static readonly RGBAColor LightSlateGray = RGBAColor.FromUint(0xff778899);
        public static readonly RGBAColor LightSteelBlue = RGBAColor.FromUint(0xffb0c4de);
        public static readonly RGBAColor LightYellow = RGBAColor.FromUint(0xffffffe0);
        /// <summary>
        /// Lime, not Green, is the full green primary: 0xff00ff00 puts 255 in the green byte,
        /// against 128 (0x80) for Green.
        /// </summary>
        public static readonly RGBAColor Lime = RGBAColor.FromUint(0xff00ff00);
        public static readonly RGBAColor LimeGreen = RGBAColor.FromUint(0xff32cd32);
        public static readonly RGBAColor Linen = RGBAColor.FromUint(0xfffaf0e6);
        public static readonly RGBAColor Magenta = RGBAColor.FromUint(0xffff00ff);
        public static readonly RGBAColor Maroon = RGBAColor.FromUint(0xff800000);
        public static readonly RGBAColor MediumAquamarine = RGBAColor.FromUint(0xff66cdaa);
        public static readonly RGBAColor MediumBlue = RGBAColor.FromUint(0xff0000cd);
        public static readonly RGBAColor MediumOrchid = RGBAColor.FromUint(0xffba55d3);
        public static readonly RGBAColor MediumPurple = RGBAColor.FromUint(0xff9370db);
        public static readonly RGBAColor MediumSeaGreen = RGBAColor.FromUint(0xff3cb371);
        public static readonly RGBAColor MediumSlateBlue = RGBAColor.FromUint(0xff7b68ee);
        public static readonly RGBAColor MediumSpringGreen = RGBAColor.FromUint(0xff00fa9a);
        public static readonly RGBAColor MediumTurquoise = RGBAColor.FromUint(0xff48d1cc);
        public static readonly RGBAColor MediumVioletRed = RGBAColor.FromUint(0xffc71585);
        public static readonly RGBAColor MidnightBlue = RGBAColor.FromUint(0xff191970);
        public static readonly RGBAColor MintCream = RGBAColor.FromUint(0xfff5fffa);
        public static readonly RGBAColor MistyRose = RGBAColor.FromUint(0xffffe4e1);
        public static readonly RGBAColor Moccasin = RGBAColor.FromUint(0xffffe4b5);
        public static readonly RGBAColor NavajoWhite = RGBAColor.FromUint(0xffffdead);
        public static readonly RGBAColor Navy = RGBAColor.FromUint(0xff000080);
        public static readonly RGBAColor OldLace = RGBAColor.FromUint(0xfffdf5e6);
        public static readonly RGBAColor Olive = RGBAColor.FromUint(0xff808000);
        public static readonly RGBAColor OliveDrab = RGBAColor.FromUint(0xff6b8e23);
        public static readonly RGBAColor Orange = RGBAColor.FromUint(0xffffa500);
        public static readonly RGBAColor OrangeRed = RGBAColor.FromUint(0xffff4500);
        public static readonly RGBAColor Orchid = RGBAColor.FromUint(0xffda70d6);
        public static readonly RGBAColor PaleGoldenrod = RGBAColor.FromUint(0xffeee8aa);
        public static readonly RGBAColor PaleGreen = RGBAColor.FromUint(0xff98fb98);
        public static readonly RGBAColor PaleTurquoise = RGBAColor.FromUint(0xffafeeee);
        public static readonly RGBAColor PaleVioletRed = RGBAColor.FromUint(0xffdb7093);
        public static readonly RGBAColor PapayaWhip = RGBAColor.FromUint(0xffffefd5);
        public static readonly RGBAColor PeachPuff = RGBAColor.FromUint(0xffffdab9);
        public static readonly RGBAColor Peru = RGBAColor.FromUint(0xffcd853f);
        public static readonly RGBAColor Pink = RGBAColor.FromUint(0xffffc0cb);
        public static readonly RGBAColor Plum = RGBAColor.FromUint(0xffdda0dd);
        public static readonly RGBAColor PowderBlue = RGBAColor.FromUint(0xffb0e0e6);
        public static readonly RGBAColor Purple = RGBAColor.FromUint(0xff800080);
        /// <summary>
        /// Red decodes to (255, 0, 0); AddLuminosity(-0.25) lowers its lightness from 0.5 to 0.25,
        /// giving temp2 0.5 and temp1 0, which yields (127, 0, 0).
        /// </summary>
        public static readonly RGBAColor Red = RGBAColor.FromUint(0xffff0000);
        public static readonly RGBAColor RosyBrown = RGBAColor.FromUint(0xffbc8f8f);
        public static readonly RGBAColor RoyalBlue = RGBAColor.FromUint(0xff4169e1);
        public static readonly RGBAColor SaddleBrown = RGBAColor.FromUint(0xff8b4513);
        public static readonly RGBAColor Salmon = RGBAColor.FromUint(0xfffa8072);
        public static readonly RGBAColor SandyBrown = RGBAColor.FromUint(0xfff4a460);
        public static readonly RGBAColor SeaGreen = RGBAColor.FromUint(0xff2e8b57);
        public static readonly RGBAColor SeaShell = RGBAColor.FromUint(0xfffff5ee);
        public static readonly RGBAColor Sienna = RGBAColor.FromUint(0xffa0522d);
        /// <summary>
        /// Silver decodes to 192 per channel, between Gray (128) and LightGray (211).
        /// </summary>
        public static readonly RGBAColor Silver = RGBAColor.FromUint(0xffc0c0c0);
        public static readonly RGBAColor SkyBlue = RGBAColor.FromUint(0xff87ceeb);
        public static readonly RGBAColor SlateBlue = RGBAColor.FromUint(0xff6a5acd);
        public static readonly RGBAColor SlateGray = RGBAColor.FromUint(0xff708090);
        public static readonly RGBAColor Snow = RGBAColor.FromUint(0xfffffafa);
        public static readonly RGBAColor SpringGreen = RGBAColor.FromUint(0xff00ff7f);
        public static readonly RGBAColor SteelBlue = RGBAColor.FromUint(0xff4682b4);
        public static readonly RGBAColor Tan = RGBAColor.FromUint(0xffd2b48c);
        public static readonly RGBAColor Teal = RGBAColor.FromUint(0xff008080);
        public static readonly RGBAColor Thistle = RGBAColor.FromUint(0xffd8bfd8);
        public static readonly RGBAColor Tomato = RGBAColor.FromUint(0xffff6347);
        /// <summary>
        /// The top byte is 0, so Transparent has alpha 0 over white channels; AddLuminosity keeps
        /// that alpha and ToPdfColor passes it on as 0.
        /// </summary>
        public static readonly RGBAColor Transparent = RGBAColor.FromUint(0x00ffffff);
        public static readonly RGBAColor Turquoise = RGBAColor.FromUint(0xff40e0d0);
        public static readonly RGBAColor Violet = RGBAColor.FromUint(0xffee82ee);
        public static readonly RGBAColor Wheat = RGBAColor.FromUint(0xfff5deb3);
        public static readonly RGBAColor WhiteSmoke = RGBAColor.FromUint(0xfff5f5f5);
        /// <summary>
        /// FromRgb(250, 250, 250) gives an opaque grey between WhiteSmoke (245 per channel) and
        /// White (255).
        /// </summary>
        public static readonly RGBAColor WhiteHalfSmoke = RGBAColor.FromRgb(250, 250, 250);
        public static readonly RGBAColor Yellow = RGBAColor.FromUint(0xffffff00);
        public static readonly RGBAColor YellowGreen = RGBAColor.FromUint(0xff9acd32);
    }
}
