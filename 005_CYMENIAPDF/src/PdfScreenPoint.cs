namespace CYMENIA.PDF
{
    /// <summary>
    /// A point on a PDF page in screen coordinates (origin top left, y down).
    /// </summary>
    public struct PdfScreenPoint
    {
        public readonly double X;
        public readonly double Y;

        public PdfScreenPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => $"({X}, {Y})";
    }
}
