/*
 * Declares the drawing surface of one PDF document. It covers adding pages, building paths from
 * moves, lines, curves, ellipses and rectangles, and painting or clipping those paths. It also
 * covers saving and restoring graphics state, coordinate transforms, colours, transparency, fonts
 * and text measurement, images, and writing the document to a stream.
 */
using System.IO;

namespace CYMENIA.PDF
{
	/// <summary>
	/// Represents a PDF document.
	/// </summary>
	public interface IPdfDocument
	{
		string Name { get; }
		double PageWidth { get; }
		double PageHeight { get; }
		IPdfFactory Factory { get; }
		/// <summary>
		/// Default size 595 by 842 is A4 portrait in PDF points.
		/// </summary>
		void AddPage(double width = 595.0, double height = 842.0);
		/// <summary>
		/// Alternative to explicit dimensions: a predefined size, portrait unless an orientation is
		/// given.
		/// </summary>
		void AddPage(PdfPageSize pageSize, PdfPageOrientation pageOrientation = PdfPageOrientation.Portrait);
		/// <summary>
		/// Three coordinate pairs: two control points, then the curve's end point.
		/// </summary>
		void AppendCubicBezier(double x1, double y1, double x2, double y2, double x3, double y3);
		void AppendEllipse(double x, double y, double w, double h);
		void AppendRectangle(double x, double y, double w, double h);
		void CloseSubPath();
		void DrawCircle(double x, double y, double r, bool fill = false);
		void DrawEllipse(double x, double y, double w, double h, bool fill = false);
		void DrawImage(IPdfImage image);
		void DrawLine(double x1, double y1, double x2, double y2);
		void DrawRectangle(double x, double y, double w, double h, bool fill = false);
		void DrawText(double x, double y, string text);
		void EndPath();
		/// <summary>
		/// evenOddRule selects the even-odd fill rule instead of the default nonzero winding rule.
		/// </summary>
		void Fill(bool evenOddRule = false);
		void FillAndStroke(bool close = true, bool evenOddRule = false);
		void FillCircle(double x, double y, double r);
		void FillEllipse(double x, double y, double w, double h);
		void FillRectangle(double x, double y, double w, double h);
		void LineTo(double x1, double y1);
		void MoveTo(double x1, double y1);
		void ResetLineDashPattern();
		void RestoreState();
		void Rotate(double angle);
		void RotateAt(double x, double y, double angle);
		void SaveState();
		void Scale(double sx, double sy);
		void SetClippingPath(bool evenOddRule = false);
		void SetClippingRectangle(double x, double y, double w, double h, bool evenOddRule = false);
		void SetColor(double r, double g, double b);
		/// <summary>
		/// Four-component overload, alongside the three-component RGB one above.
		/// </summary>
		void SetColor(double c, double m, double y, double k);
		void SetFillAlpha(double alpha);
		void SetFillColor(double r, double g, double b);
		void SetFont(string fontName, double fontSize, bool bold = false, bool italic = false);
		void SetHorizontalTextScaling(double scale);
		void SetLineWidth(double w);
		void SetMiterLimit(double ml);
		void SetStrokeAlpha(double alpha);
		void Stroke(bool close = true);
		void Transform(double a, double b, double c, double d, double e, double f);
		void Translate(double x, double y);
		IPdfImage CreateImage(string imageFileName);
		/// <summary>
		/// Results come back through the out parameters rather than a return value.
		/// </summary>
		void MeasureText(string text, out double width, out double height);
		void Serialize(Stream stream);
	}
}
