/*
 * Tests drive a PdfPage bound to a RecordingPdfDocument and compare the logged call strings with
 * expected ones. Every expected y value comes from the recorder's 842-point page height, because
 * the page places shapes from the top while the document measures from the bottom.
 */
using CYMENIA.PDF;
using Xunit;

namespace CYMENIA.Tests.Pdf
{
    public class PdfRenderContextTests
    {
        /// <summary>
        /// Rendering the page logs calls of its own, so clearing them leaves each test only the
        /// calls its drawing makes.
        /// </summary>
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
            // 842 - 20 - 40 = 782 is the rectangle's bottom edge, measured up from the page
            // bottom.
            Assert.Contains("FillRectangle 10 782 30 40", document.Calls);

            document.Calls.Clear();
            page.DrawRectangle(new PdfRect(10, 20, 30, 40), PdfColors.Transparent, PdfColors.Black, 0);
            // A transparent fill with the stroke given a zero last argument logs no call at all.
            Assert.Empty(document.Calls);
        }

        [Fact]
        public void TextIsAnchoredByItsAlignmentAndFontSizeConvertedToPoints()
        {
            var (page, document) = Page();
            page.DrawText(new PdfScreenPoint(100, 100), "abcd", PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
            // 16 becomes 12 (times 0.75); 842 - 100 = 742; "abcd" measures 24 by 10, so centering
            // shifts left 12 and top alignment shifts down 10.
            Assert.Equal(new[] { "SaveState", "SetFont 12 False", "SetFillColor 0 0 0", "SetFillAlpha 1", "Translate 100 742", "Translate -12 -10", "Clip 0 0 24 10", "DrawText abcd", "RestoreState" }, document.Calls);
        }

        [Fact]
        public void AWordWiderThanTheLineGetsALineOfItsOwnAndTheTextGoesOn()
        {
            var (page, document) = Page();
            var longWord = new string('b', 20);
            page.DrawMultilineText("a " + longWord + " c", 12, new PdfRect(0, 0, 100, 200), 5, 5);
            // Substring(8) drops the "DrawText" prefix and Trim the space after it.
            var drawn = document.Calls.FindAll(x => x.StartsWith("DrawText")).ConvertAll(x => x.Substring(8).Trim());
            // The word measures 120 points, wider than the 100-point rectangle.
            Assert.Equal(new[] { "a", longWord, "c" }, drawn);
        }

        [Fact]
        public void AGraphIsClippedToItsOwnFrameOnThePageAndTheClipIsReleased()
        {
            var (page, document) = Page();
            page.DrawGraph(new PdfScreenPoint(40, 60), 200, 100, new EmptyPlot());
            // 842 - 60 - 100 = 682; EmptyPlot draws nothing, so only save, clip and restore
            // remain.
            Assert.Equal(new[] { "SaveState", "Clip 40 682 200 100", "RestoreState" }, document.Calls);
        }

        class EmptyPlot : IPdfPlot
        {
            public void Update(bool updateData) { }
            public void Render(PdfRenderContext context, double width, double height) { }
        }
    }
}
