namespace CYMENIA.PDF
{
    /// <summary>
    /// Constant PDF colors.
    /// </summary>
    public static class PdfColors
    {
        /// <summary>
        /// Color to use to identify the CYMENIA Version in PDF titles
        /// </summary>
        public static readonly PdfColor VmColor = PdfColor.FromRgb(27, 130, 201);

        /// <summary>
        /// A transparent PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor Transparent = PdfColor.FromArgb(0, 0, 0, 0);

        /// <summary>
        /// A black PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor Black = PdfColor.FromRgb(0, 0, 0);

        /// <summary>
        /// A white PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor White = PdfColor.FromRgb(255, 255, 255);

        /// <summary>
        /// A gray PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor Gray = PdfColor.FromUInt32(0xFF808080);

        /// <summary>
        /// A dark gray PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor DarkGray = PdfColor.FromUInt32(0xFFA9A9A9);

        /// <summary>
        /// A light gray PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor LightGray = PdfColor.FromUInt32(0xFFD3D3D3);

        /// <summary>
        /// A dark slate gray PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor DarkSlateGray = PdfColor.FromUInt32(0xFF2F4F4F);

        /// <summary>
        /// A whitesmoke PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor WhiteSmoke = PdfColor.FromUInt32(0xFFF5F5F5);

        /// <summary>
        /// A white half smoke PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor WhiteHalfSmoke = PdfColor.FromRgb(250, 250, 250);

        /// <summary>
        /// A gainsboro PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor Gainsboro = PdfColor.FromUInt32(0xFFDCDCDC);

        /// <summary>
        /// An orange PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor Orange = PdfColor.FromUInt32(0xFFFFA500);

        /// <summary>
        /// A pale green PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor PaleGreen = PdfColor.FromUInt32(0xFF98FB98);

        /// <summary>
        /// A dark red PDF color to use in graphic softcopies.
        /// </summary>
        public static readonly PdfColor DarkRed = PdfColor.FromRgb(139, 0, 0);
    }

}
