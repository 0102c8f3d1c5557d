namespace CYMENIA.PDF
{
    /// <summary>
    /// A width and height on a PDF page.
    /// </summary>
    public struct PdfSize
    {
        public readonly double Width;
        public readonly double Height;

        public PdfSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString() => $"{Width} x {Height}";
    }
}
