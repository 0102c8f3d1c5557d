namespace CYMENIA.PDF
{
    /// <summary>
    /// An ARGB colour used in PDF softcopies. The default value (all zero) is a transparent colour.
    /// </summary>
    public struct PdfColor
    {
        public readonly byte A;
        public readonly byte R;
        public readonly byte G;
        public readonly byte B;

        public PdfColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static PdfColor FromArgb(byte a, byte r, byte g, byte b) => new PdfColor(a, r, g, b);

        public static PdfColor FromRgb(byte r, byte g, byte b) => new PdfColor(255, r, g, b);

        /// <summary>
        /// The same colour with another alpha.
        /// </summary>
        public static PdfColor FromAColor(byte a, PdfColor color) => new PdfColor(a, color.R, color.G, color.B);

        /// <summary>
        /// A colour from its 0xAARRGGBB value.
        /// </summary>
        public static PdfColor FromUInt32(uint argb) =>
            new PdfColor((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);

        public bool IsVisible() => A > 0;

        public static bool operator ==(PdfColor a, PdfColor b) => a.Equals(b);

        public static bool operator !=(PdfColor a, PdfColor b) => !a.Equals(b);

        public override bool Equals(object obj) =>
            obj is PdfColor c && c.A == A && c.R == R && c.G == G && c.B == B;

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}
