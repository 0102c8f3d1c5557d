namespace CYMENIA.PDF
{
    /// <summary>
    /// PDF pages structure.
    /// </summary>
    public class PdfPage : PdfRenderContext
    {
        /// <summary>
        /// Font size used for big headers.
        /// </summary>
        public const double BigHeaderFontSize = 20;

        /// <summary>
        /// Font size used for headers.
        /// </summary>
        public const double HeaderFontSize = 16;

        /// <summary>
        /// Font size used for content.
        /// </summary>
        public const double ContentFontSize = 12;

        /// <summary>
        /// Font size used for large content.
        /// </summary>
        public const double LargeContentFontSize = 14;

        /// <summary>
        /// Font size used for small content.
        /// </summary>
        public const double SmallContentFontSize = 10;

        #region Attributes

        /// <summary>
        /// Number of this page.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Total number of pages related to this one.
        /// </summary>
        public int PageTotal { get; set; }

        /// <summary>
        /// String concatenating actual page number with page total.
        /// </summary>
        public string PageNumberString => $"{PageNumber} of {PageTotal}";

        #endregion

        #region Render methods

        /// <summary>
        /// Renders this page.
        /// </summary>
        /// <param name="document">Document where this page will be drawn.</param>
        public virtual void Render(IPdfDocument document)
        {
            #region Configuring

            this.Document = document;
            // Margins scale with the page size, so any page format keeps the same proportions; the
            // left and right margins are each about 4.1% of the width.
            this.XMargin = 0.041176470588235294 * PageWidth;
            this.YMargin = 0.031818181818181815 * PageHeight;
            // Usable area inside the margins on both sides; every column width below is a fraction
            // of this, not of the full page.
            this.FuncPw = PageWidth - XMargin * 2;
            this.FuncPh = PageHeight - YMargin * 2;

            // A third is rounded to 0.33333, so three such columns fall a hair short of FuncPw;
            // code that lays out columns relies on this only being approximate.
            this.ThirdPw = FuncPw * 0.33333;
            this.FourthPw = FuncPw * 0.25;
            this.FifthPw = FuncPw * 0.2;
            this.EighthPw = FuncPw * 0.125;
            this.TenthPw = FuncPw * 0.1;
            this.TwentyPw = FuncPw * 0.05;

            // The whole page, margins included, is painted white before any content so later
            // drawing sits on an opaque background; the fill colour stays white afterwards.
            SetFillColor(PdfColors.White);
            Document.FillRectangle(0, 0, PageWidth, PageHeight);

            #endregion
        }

        #endregion
    }
}
