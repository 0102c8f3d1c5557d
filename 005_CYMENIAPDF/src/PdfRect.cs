namespace CYMENIA.PDF
{
    /// <summary>
    /// A rectangle on a PDF page in screen coordinates (origin top left, y down).
    /// </summary>
    public struct PdfRect
    {
        public readonly double Left;
        public readonly double Top;
        public readonly double Width;
        public readonly double Height;

        public PdfRect(double x, double y, double width, double height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }

        public PdfRect(PdfScreenPoint topLeft, PdfSize size)
            : this(topLeft.X, topLeft.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// A rectangle from two corners.
        /// </summary>
        public static PdfRect Create(double x0, double y0, double x1, double y1) =>
            new PdfRect(System.Math.Min(x0, x1), System.Math.Min(y0, y1), System.Math.Abs(x1 - x0), System.Math.Abs(y1 - y0));

        public double Right => Left + Width;

        public double Bottom => Top + Height;

        public PdfScreenPoint TopLeft => new PdfScreenPoint(Left, Top);

        public PdfSize Size => new PdfSize(Width, Height);

        /// <summary>
        /// The same rectangle moved by the given distances.
        /// </summary>
        public PdfRect Offset(double dx, double dy) => new PdfRect(Left + dx, Top + dy, Width, Height);

        public override string ToString() => $"({Left}, {Top}, {Width}, {Height})";
    }
}
