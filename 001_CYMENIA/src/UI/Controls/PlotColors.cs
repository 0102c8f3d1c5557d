/*
 * Defines a fixed palette of named Xamarin.Forms colors. Each color is built once, when the class
 * is first used, by passing a packed 32-bit unsigned value to Color.FromUint. There are no
 * methods: callers read the static readonly fields directly. Because the fields cannot be
 * reassigned, the palette stays the same for the life of the process. FromUint reads its argument
 * as 0xAARRGGBB, with alpha in the top byte followed by red, green and blue.
 */
using Xamarin.Forms;
namespace CYMENIA.UI.Controls;

/// <summary>
/// A static class cannot be instantiated, so this one serves only to group the fields. Every
/// literal is written in decimal, so convert it to hex before editing to see its alpha, red, green
/// and blue bytes.
/// </summary>
public static class PlotColors
{
	/// <summary>
	/// Every field except Transparent holds a value of at least 4278190080 (0xFF000000), so its
	/// alpha byte is 255 and the color is fully opaque; a new entry written with a smaller value
	/// would come out partly or fully see-through.
	/// </summary>
	public static readonly Color AliceBlue = Color.FromUint(4293982463u);

    public static readonly Color AntiqueWhite = Color.FromUint(4294634455u);

    /// <summary>
    /// Aqua and Cyan are separate fields holding the same value 4278255615 (0xFF00FFFF), so they
    /// render identically, and editing one leaves the other unchanged.
    /// </summary>
    public static readonly Color Aqua = Color.FromUint(4278255615u);

    public static readonly Color Aquamarine = Color.FromUint(4286578644u);

    public static readonly Color Azure = Color.FromUint(4293984255u);

    public static readonly Color Beige = Color.FromUint(4294309340u);

    public static readonly Color Bisque = Color.FromUint(4294960324u);

    /// <summary>
    /// Black is 4278190080 = 0xFF000000: alpha 255 with red, green and blue all zero.
    /// </summary>
    public static readonly Color Black = Color.FromUint(4278190080u);

    public static readonly Color BlanchedAlmond = Color.FromUint(4294962125u);

    /// <summary>
    /// Blue is 4278190335 = 0xFF0000FF, the opaque base plus 255, which shows that blue sits in the
    /// lowest byte.
    /// </summary>
    public static readonly Color Blue = Color.FromUint(4278190335u);

    public static readonly Color BlueViolet = Color.FromUint(4287245282u);

    public static readonly Color Brown = Color.FromUint(4289014314u);

    public static readonly Color BurlyWood = Color.FromUint(4292786311u);

    public static readonly Color CadetBlue = Color.FromUint(4284456608u);

    public static readonly Color Chartreuse = Color.FromUint(4286578432u);

    public static readonly Color Chocolate = Color.FromUint(4291979550u);

    public static readonly Color Coral = Color.FromUint(4294934352u);

    public static readonly Color CornflowerBlue = Color.FromUint(4284782061u);

    public static readonly Color Cornsilk = Color.FromUint(4294965468u);

    public static readonly Color Crimson = Color.FromUint(4292613180u);

    public static readonly Color Cyan = Color.FromUint(4278255615u);

    public static readonly Color DarkBlue = Color.FromUint(4278190219u);

    public static readonly Color DarkCyan = Color.FromUint(4278225803u);

    public static readonly Color DarkGoldenrod = Color.FromUint(4290283019u);

    /// <summary>
    /// DarkGray is 4289309097 = 0xFFA9A9A9, with each channel at 169, which is lighter than Gray's
    /// 128 per channel despite the name.
    /// </summary>
    public static readonly Color DarkGray = Color.FromUint(4289309097u);

    public static readonly Color DarkGreen = Color.FromUint(4278215680u);

    public static readonly Color DarkKhaki = Color.FromUint(4290623339u);

    public static readonly Color DarkMagenta = Color.FromUint(4287299723u);

    public static readonly Color DarkOliveGreen = Color.FromUint(4283788079u);

    public static readonly Color DarkOrange = Color.FromUint(4294937600u);

    public static readonly Color DarkOrchid = Color.FromUint(4288230092u);

    public static readonly Color DarkRed = Color.FromUint(4287299584u);

    public static readonly Color DarkSalmon = Color.FromUint(4293498490u);

    public static readonly Color DarkSeaGreen = Color.FromUint(4287609999u);

    public static readonly Color DarkSlateBlue = Color.FromUint(4282924427u);

    public static readonly Color DarkSlateGray = Color.FromUint(4281290575u);

    public static readonly Color DarkTurquoise = Color.FromUint(4278243025u);

    public static readonly Color DarkViolet = Color.FromUint(4287889619u);

    public static readonly Color DeepPink = Color.FromUint(4294907027u);

    public static readonly Color DeepSkyBlue = Color.FromUint(4278239231u);

    public static readonly Color DimGray = Color.FromUint(4285098345u);

    public static readonly Color DodgerBlue = Color.FromUint(4280193279u);

    public static readonly Color Firebrick = Color.FromUint(4289864226u);

    public static readonly Color FloralWhite = Color.FromUint(4294966000u);

    public static readonly Color ForestGreen = Color.FromUint(4280453922u);

    /// <summary>
    /// Fuchsia and Magenta both hold 4294902015 (0xFFFF00FF), so, like Aqua and Cyan, they are two
    /// names for one color.
    /// </summary>
    public static readonly Color Fuchsia = Color.FromUint(4294902015u);

    public static readonly Color Gainsboro = Color.FromUint(4292664540u);

    public static readonly Color GhostWhite = Color.FromUint(4294506751u);

    public static readonly Color Gold = Color.FromUint(4294956800u);

    public static readonly Color Goldenrod = Color.FromUint(4292519200u);

    /// <summary>
    /// Gray is 4286611584 = 0xFF808080, 128 in each of red, green and blue.
    /// </summary>
    public static readonly Color Gray = Color.FromUint(4286611584u);

    /// <summary>
    /// Green is 4278222848 = 0xFF008000, green at only 128; the value with the green byte at 255 is
    /// Lime, below.
    /// </summary>
    public static readonly Color Green = Color.FromUint(4278222848u);

    public static readonly Color GreenYellow = Color.FromUint(4289593135u);

    public static readonly Color Honeydew = Color.FromUint(4293984240u);

    public static readonly Color HotPink = Color.FromUint(4294928820u);

    public static readonly Color IndianRed = Color.FromUint(4291648604u);

    public static readonly Color Indigo = Color.FromUint(4283105410u);

    public static readonly Color Ivory = Color.FromUint(4294967280u);

    public static readonly Color Khaki = Color.FromUint(4293977740u);

    public static readonly Color Lavender = Color.FromUint(4293322490u);

    public static readonly Color LavenderBlush = Color.FromUint(4294963445u);

    public static readonly Color LawnGreen = Color.FromUint(4286381056u);

    public static readonly Color LemonChiffon = Color.FromUint(4294965965u);

    public static readonly Color LightBlue = Color.FromUint(4289583334u);

    public static readonly Color LightCoral = Color.FromUint(4293951616u);

    public static readonly Color LightCyan = Color.FromUint(4292935679u);

    public static readonly Color LightGoldenrodYellow = Color.FromUint(4294638290u);

    public static readonly Color LightGray = Color.FromUint(4292072403u);

    public static readonly Color LightGreen = Color.FromUint(4287688336u);

    public static readonly Color LightPink = Color.FromUint(4294948545u);

    public static readonly Color LightSalmon = Color.FromUint(4294942842u);

    public static readonly Color LightSeaGreen = Color.FromUint(4280332970u);

    public static readonly Color LightSkyBlue = Color.FromUint(4287090426u);

    public static readonly Color LightSlateGray = Color.FromUint(4286023833u);

    public static readonly Color LightSteelBlue = Color.FromUint(4289774814u);

    public static readonly Color LightYellow = Color.FromUint(4294967264u);

    /// <summary>
    /// Lime is 4278255360 = 0xFF00FF00: 0xFF000000 plus 65280, which sets only the green byte to
    /// 255.
    /// </summary>
    public static readonly Color Lime = Color.FromUint(4278255360u);

    public static readonly Color LimeGreen = Color.FromUint(4281519410u);

    public static readonly Color Linen = Color.FromUint(4294635750u);

    public static readonly Color Magenta = Color.FromUint(4294902015u);

    /// <summary>
    /// Maroon is 4286578688 = 0xFF800000, red at 128 and the other channels at 0, half the red of
    /// Red.
    /// </summary>
    public static readonly Color Maroon = Color.FromUint(4286578688u);

    public static readonly Color MediumAquamarine = Color.FromUint(4284927402u);

    public static readonly Color MediumBlue = Color.FromUint(4278190285u);

    public static readonly Color MediumOrchid = Color.FromUint(4290401747u);

    public static readonly Color MediumPurple = Color.FromUint(4287852763u);

    public static readonly Color MediumSeaGreen = Color.FromUint(4282168177u);

    public static readonly Color MediumSlateBlue = Color.FromUint(4286277870u);

    public static readonly Color MediumSpringGreen = Color.FromUint(4278254234u);

    public static readonly Color MediumTurquoise = Color.FromUint(4282962380u);

    public static readonly Color MediumVioletRed = Color.FromUint(4291237253u);

    public static readonly Color MidnightBlue = Color.FromUint(4279834992u);

    public static readonly Color MintCream = Color.FromUint(4294311930u);

    public static readonly Color MistyRose = Color.FromUint(4294960353u);

    public static readonly Color Moccasin = Color.FromUint(4294960309u);

    public static readonly Color NavajoWhite = Color.FromUint(4294958765u);

    /// <summary>
    /// Navy is 4278190208 = 0xFF000080: the opaque base plus 128, half of Blue's blue byte.
    /// </summary>
    public static readonly Color Navy = Color.FromUint(4278190208u);

    public static readonly Color OldLace = Color.FromUint(4294833638u);

    public static readonly Color Olive = Color.FromUint(4286611456u);

    public static readonly Color OliveDrab = Color.FromUint(4285238819u);

    public static readonly Color Orange = Color.FromUint(4294944000u);

    public static readonly Color OrangeRed = Color.FromUint(4294919424u);

    public static readonly Color Orchid = Color.FromUint(4292505814u);

    public static readonly Color PaleGoldenrod = Color.FromUint(4293847210u);

    public static readonly Color PaleGreen = Color.FromUint(4288215960u);

    public static readonly Color PaleTurquoise = Color.FromUint(4289720046u);

    public static readonly Color PaleVioletRed = Color.FromUint(4292571283u);

    public static readonly Color PapayaWhip = Color.FromUint(4294963157u);

    public static readonly Color PeachPuff = Color.FromUint(4294957753u);

    public static readonly Color Peru = Color.FromUint(4291659071u);

    public static readonly Color Pink = Color.FromUint(4294951115u);

    public static readonly Color Plum = Color.FromUint(4292714717u);

    public static readonly Color PowderBlue = Color.FromUint(4289781990u);

    public static readonly Color Purple = Color.FromUint(4286578816u);

    /// <summary>
    /// Red is 4294901760 = 0xFFFF0000, the opaque base plus 16711680, so red occupies the byte just
    /// below alpha.
    /// </summary>
    public static readonly Color Red = Color.FromUint(4294901760u);

    public static readonly Color RosyBrown = Color.FromUint(4290547599u);

    public static readonly Color RoyalBlue = Color.FromUint(4282477025u);

    public static readonly Color SaddleBrown = Color.FromUint(4287317267u);

    public static readonly Color Salmon = Color.FromUint(4294606962u);

    public static readonly Color SandyBrown = Color.FromUint(4294222944u);

    public static readonly Color SeaGreen = Color.FromUint(4281240407u);

    public static readonly Color SeaShell = Color.FromUint(4294964718u);

    public static readonly Color Sienna = Color.FromUint(4288696877u);

    /// <summary>
    /// Silver is 4290822336 = 0xFFC0C0C0, 192 per channel, which puts it between DarkGray at 169
    /// and LightGray at 211.
    /// </summary>
    public static readonly Color Silver = Color.FromUint(4290822336u);

    public static readonly Color SkyBlue = Color.FromUint(4287090411u);

    public static readonly Color SlateBlue = Color.FromUint(4285160141u);

    public static readonly Color SlateGray = Color.FromUint(4285563024u);

    public static readonly Color Snow = Color.FromUint(4294966010u);

    public static readonly Color SpringGreen = Color.FromUint(4278255487u);

    public static readonly Color SteelBlue = Color.FromUint(4282811060u);

    public static readonly Color Tan = Color.FromUint(4291998860u);

    public static readonly Color Teal = Color.FromUint(4278222976u);

    public static readonly Color Thistle = Color.FromUint(4292394968u);

    public static readonly Color Tomato = Color.FromUint(4294927175u);

    /// <summary>
    /// Transparent is 16777215 = 0x00FFFFFF. That is below 2^24, so its alpha byte is 0 while red,
    /// green and blue are all 255; with zero alpha the color bytes have no visible effect.
    /// </summary>
    public static readonly Color Transparent = Color.FromUint(16777215u);

    public static readonly Color Turquoise = Color.FromUint(4282441936u);

    public static readonly Color Violet = Color.FromUint(4293821166u);

    public static readonly Color Wheat = Color.FromUint(4294303411u);

    /// <summary>
    /// White is 4294967295 = 0xFFFFFFFF, the largest uint, so no palette value can exceed it.
    /// </summary>
    public static readonly Color White = Color.FromUint(4294967295u);

    public static readonly Color WhiteSmoke = Color.FromUint(4294309365u);

    /// <summary>
    /// Yellow is 4294967040 = 0xFFFFFF00: red and green at 255, blue at 0.
    /// </summary>
    public static readonly Color Yellow = Color.FromUint(4294967040u);

    public static readonly Color YellowGreen = Color.FromUint(4288335154u);
}
