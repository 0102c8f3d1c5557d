/*
 * Stands in for the PDF output: most drawing and state calls become short strings appended to
 * Calls in the order received, so a test can assert on a whole sequence or search it. Page size is
 * the only state that changes, and the code under test reads it to flip coordinates. Path
 * building, transforms, dashes and clipping paths do nothing and leave no trace, so their effect
 * cannot be asserted here.
 */
using System.Collections.Generic;
using System.IO;
using CYMENIA.PDF;

namespace CYMENIA.Tests.Pdf
{
    /// <summary>
    /// Test helper: an IPdfDocument that records the drawing calls it receives.
    /// Text measures 6 points a character and 10 points high.
    /// </summary>
    public class RecordingPdfDocument : IPdfDocument
    {
        /// <summary>
        /// Public and mutable so tests can clear it between steps; each entry is a verb followed by
        /// space-separated values.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public string Name => "test";
        public double PageWidth { get; private set; } = 595;
        public double PageHeight { get; private set; } = 842;
        /// <summary>
        /// No factory is provided; code asking for one gets null.
        /// </summary>
        public IPdfFactory Factory => null;
        /// <summary>
        /// Values are formatted by string interpolation under the current culture, so whole numbers
        /// appear without decimals, for example 782 rather than 782.0.
        /// </summary>
        void Log(string call) => Calls.Add(call);
        public void AddPage(double width = 595, double height = 842) { PageWidth = width; PageHeight = height; }
        /// <summary>
        /// Ignores its arguments, so PageWidth and PageHeight keep their previous values.
        /// </summary>
        public void AddPage(PdfPageSize pageSize, PdfPageOrientation pageOrientation = PdfPageOrientation.Portrait) { }
        /// <summary>
        /// Logs only the word Bezier, so control points cannot be checked.
        /// </summary>
        public void AppendCubicBezier(double x1, double y1, double x2, double y2, double x3, double y3) => Log("Bezier");
        public void AppendEllipse(double x, double y, double w, double h) => Log($"AppendEllipse {x} {y} {w} {h}");
        public void AppendRectangle(double x, double y, double w, double h) => Log($"AppendRectangle {x} {y} {w} {h}");
        public void CloseSubPath() { }
        public void DrawCircle(double x, double y, double r, bool fill = false) => Log($"DrawCircle {x} {y} {r} {fill}");
        public void DrawEllipse(double x, double y, double w, double h, bool fill = false) => Log($"DrawEllipse {x} {y} {w} {h} {fill}");
        public void DrawImage(IPdfImage image) => Log("DrawImage");
        public void DrawLine(double x1, double y1, double x2, double y2) => Log($"DrawLine {x1} {y1} {x2} {y2}");
        public void DrawRectangle(double x, double y, double w, double h, bool fill = false) => Log($"DrawRectangle {x} {y} {w} {h} {fill}");
        /// <summary>
        /// Position is not recorded; tests check placement through the Translate calls logged
        /// before it.
        /// </summary>
        public void DrawText(double x, double y, string text) => Log($"DrawText {text}");
        public void EndPath() { }
        public void Fill(bool evenOddRule = false) => Log("Fill");
        public void FillAndStroke(bool close = true, bool evenOddRule = false) => Log("FillAndStroke");
        public void FillCircle(double x, double y, double r) => Log($"FillCircle {x} {y} {r}");
        public void FillEllipse(double x, double y, double w, double h) => Log($"FillEllipse {x} {y} {w} {h}");
        public void FillRectangle(double x, double y, double w, double h) => Log($"FillRectangle {x} {y} {w} {h}");
        public void LineTo(double x1, double y1) => Log($"LineTo {x1} {y1}");
        public void MoveTo(double x1, double y1) => Log($"MoveTo {x1} {y1}");
        public void ResetLineDashPattern() { }
        public void RestoreState() => Log("RestoreState");
        public void Rotate(double angle) => Log($"Rotate {angle}");
        public void RotateAt(double x, double y, double angle) { }
        public void SaveState() => Log("SaveState");
        public void Scale(double sx, double sy) { }
        public void SetClippingPath(bool evenOddRule = false) { }
        /// <summary>
        /// Logged under the short name Clip; the even-odd flag is dropped.
        /// </summary>
        public void SetClippingRectangle(double x, double y, double w, double h, bool evenOddRule = false) => Log($"Clip {x} {y} {w} {h}");
        public void SetColor(double r, double g, double b) => Log($"SetColor {r} {g} {b}");
        public void SetColor(double c, double m, double y, double k) { }
        public void SetFillAlpha(double alpha) => Log($"SetFillAlpha {alpha}");
        public void SetFillColor(double r, double g, double b) => Log($"SetFillColor {r} {g} {b}");
        /// <summary>
        /// Only size and bold are kept, so a test sees "SetFont 12 False" whatever the font name or
        /// italic flag.
        /// </summary>
        public void SetFont(string fontName, double fontSize, bool bold = false, bool italic = false) => Log($"SetFont {fontSize} {bold}");
        public void SetHorizontalTextScaling(double scale) { }
        public void SetLineWidth(double w) => Log($"SetLineWidth {w}");
        public void SetMiterLimit(double ml) { }
        public void SetStrokeAlpha(double alpha) => Log($"SetStrokeAlpha {alpha}");
        public void Stroke(bool close = true) => Log("Stroke");
        public void Transform(double a, double b, double c, double d, double e, double f) { }
        public void Translate(double x, double y) => Log($"Translate {x} {y}");
        /// <summary>
        /// No images can be loaded; callers receive null.
        /// </summary>
        public IPdfImage CreateImage(string imageFileName) => null;
        /// <summary>
        /// "abcd" measures 24 by 10, which sets the offsets and clip size the alignment test
        /// expects.
        /// </summary>
        public void MeasureText(string text, out double width, out double height) { width = 6 * text.Length; height = 10; }
        /// <summary>
        /// Nothing is written, so the stream is left unchanged.
        /// </summary>
        public void Serialize(Stream stream) { }
    }
}
