using CYMENIA.PDF;
using Xunit;

namespace CYMENIA.Tests.Pdf
{
    public class PdfRenderContextTests
    {
        static (PdfPage, RecordingPdfDocument) Page()
        {
            var document = new RecordingPdfDocument();
            var page = new PdfPage();
            page.Render(document);
            document.Calls.Clear();
            return (page, document);
        }

        [Fact]
        public void ScreenRectanglesAreFlippedOntoThePageAndInvisibleOnesSkipped()
        {
            var (page, document) = Page();
            page.DrawRectangle(new PdfRect(10, 20, 30, 40), PdfColors.Black, PdfColors.Transparent);
            Assert.Contains("FillRectangle 10 782 30 40", document.Calls);

            document.Calls.Clear();
            page.DrawRectangle(new PdfRect(10, 20, 30, 40), PdfColors.Transparent, PdfColors.Black, 0);
            Assert.Empty(document.Calls);
        }

        [Fact]
        public void TextIsAnchoredByItsAlignmentAndFontSizeConvertedToPoints()
        {
            var (page, document) = Page();
            page.DrawText(new PdfScreenPoint(100, 100), "abcd", PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
            Assert.Equal(new[] { "SaveState", "SetFont 12 False", "SetFillColor 0 0 0", "SetFillAlpha 1", "Translate 100 742", "Translate -12 -10", "Clip 0 0 24 10", "DrawText abcd", "RestoreState" }, document.Calls);
        }
    }
}
