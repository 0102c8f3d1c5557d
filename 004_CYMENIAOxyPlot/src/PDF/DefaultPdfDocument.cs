/*
 * Implements IPdfDocument on top of an ExtendedPortableDocument that it creates itself. Almost
 * every drawing, path, state and text call passes unchanged to that document, so callers follow
 * its rules for paths and graphics state. The class adds a document name, which also becomes the
 * PDF title. It also keeps a factory for loading images and translates its own page size and
 * orientation enums to OxyPlot's. Serialize writes the finished document to a stream.
 */
namespace CYMENIA.OxyPlot.PDF
{
  using System.IO;

  using CYMENIA.PDF;

  using PageSize = CYMENIA.PDF.PdfPageSize;

  public class DefaultPdfDocument : IPdfDocument
  {
    private IPdfFactory _factory;

    private ExtendedPortableDocument _doc;

    private string _name;

    /// <summary>
    /// A null name becomes an empty string, so Name and the PDF title are never null.
    /// </summary>
    public DefaultPdfDocument(IPdfFactory factory, string name)
    {
      _factory = factory;
      _doc = new ExtendedPortableDocument();
      _name = name ?? "";
      _doc.Title = _name;
    }

    public string Name => _name;

    public double PageHeight => _doc.PageHeight;

    public double PageWidth => _doc.PageWidth;

    public IPdfFactory Factory => _factory;

    public IPdfImage CreateImage(string name)
    {
      // Only loads the image through the factory. It is not placed in the document until DrawImage
      // is called.
      return Factory.CreateImageFromResource(name);
    }

    /// <summary>
    /// The default 595 by 842 matches A4 portrait at 72 units per inch.
    /// </summary>
    public void AddPage(double width = 595.0, double height = 842)
    {
      _doc.AddPage(width, height);
    }

    public void AddPage(PageSize pageSize, PdfPageOrientation pageOrientation = PdfPageOrientation.Portrait)
    {
      global::OxyPlot.PageSize size;
      global::OxyPlot.PageOrientation orientation;

      // A page size with no case here falls back to A3, not A4.
      switch (pageSize)
      {
        case PageSize.A3:
          size = global::OxyPlot.PageSize.A3;
          break;

        case PageSize.A4:
          size = global::OxyPlot.PageSize.A4;
          break;

        case PageSize.Letter:
          size = global::OxyPlot.PageSize.Letter;
          break;

        default:
          size = global::OxyPlot.PageSize.A3;
          break;
      }

      // Any orientation other than Landscape gives a portrait page.
      if (pageOrientation == PdfPageOrientation.Landscape)
      {
        orientation = global::OxyPlot.PageOrientation.Landscape;
      }
      else
      {
        orientation = global::OxyPlot.PageOrientation.Portrait;
      }

      _doc.AddPage(size, orientation);
    }

    public void AppendCubicBezier(double x1, double y1, double x2, double y2, double x3, double y3)
    {
      _doc.AppendCubicBezier(x1, y1, x2, y2, x3, y3);
    }

    public void AppendEllipse(double x, double y, double w, double h)
    {
      _doc.AppendEllipse(x, y, w, h);
    }

    public void AppendRectangle(double x, double y, double w, double h)
    {
      _doc.AppendRectangle(x, y, w, h);
    }

    public void CloseSubPath()
    {
      _doc.CloseSubPath();
    }

    public void DrawCircle(double x, double y, double r, bool fill = false)
    {
      _doc.DrawCircle(x, y, r, fill);
    }

    public void DrawEllipse(double x, double y, double w, double h, bool fill = false)
    {
      _doc.DrawEllipse(x, y, w, h, fill);
    }

    /// <summary>
    /// Only images of type DefaultPdfImage carry the wrapped image that can be drawn. Any other
    /// IPdfImage is ignored without error.
    /// </summary>
    public void DrawImage(IPdfImage image)
    {
      if (image is DefaultPdfImage defImage)
      {
        _doc.DrawImage(defImage.Image);
      }
    }

    public void DrawLine(double x1, double y1, double x2, double y2)
    {
      _doc.DrawLine(x1, y1, x2, y2);
    }

    public void DrawRectangle(double x, double y, double w, double h, bool fill = false)
    {
      _doc.DrawRectangle(x, y, w, h, fill);
    }

    public void DrawText(double x, double y, string text)
    {
      _doc.DrawText(x, y, text);
    }

    public void EndPath()
    {
      _doc.EndPath();
    }

    public void Fill(bool evenOddRule = false)
    {
      _doc.Fill(evenOddRule);
    }

    public void FillAndStroke(bool close = true, bool evenOddRule = false)
    {
      _doc.FillAndStroke(close, evenOddRule);
    }

    public void FillCircle(double x, double y, double r)
    {
      _doc.FillCircle(x, y, r);
    }

    public void FillEllipse(double x, double y, double w, double h)
    {
      _doc.FillEllipse(x, y, w, h);
    }

    public void FillRectangle(double x, double y, double w, double h)
    {
      _doc.FillRectangle(x, y, w, h);
    }

    public void LineTo(double x1, double y1)
    {
      _doc.LineTo(x1, y1);
    }

    /// <summary>
    /// Width and height come back through the out parameters, measured with the document's current
    /// font.
    /// </summary>
    public void MeasureText(string text, out double width, out double height)
    {
      _doc.MeasureText(text, out width, out height);
    }

    public void MoveTo(double x1, double y1)
    {
      _doc.MoveTo(x1, y1);
    }

    public void ResetLineDashPattern()
    {
      _doc.ResetLineDashPattern();
    }

    /// <summary>
    /// Should match an earlier SaveState, following PDF's graphics state stack.
    /// </summary>
    public void RestoreState()
    {
      _doc.RestoreState();
    }

    public void Rotate(double angle)
    {
      _doc.Rotate(angle);
    }

    public void RotateAt(double x, double y, double angle)
    {
      _doc.RotateAt(x, y, angle);
    }

    public void SaveState()
    {
      _doc.SaveState();
    }

    public void Scale(double sx, double sy)
    {
      _doc.Scale(sx, sy);
    }

    /// <summary>
    /// Writes the whole document in its current state to the stream. The stream is not closed here.
    /// </summary>
    public void Serialize(Stream stream)
    {
      _doc.Save(stream);
    }

    public void SetClippingPath(bool evenOddRule = false)
    {
      _doc.SetClippingPath(evenOddRule);
    }

    public void SetClippingRectangle(double x, double y, double w, double h, bool evenOddRule = false)
    {
      _doc.SetClippingRectangle(x, y, w, h, evenOddRule);
    }

    /// <summary>
    /// Three arguments set an RGB color and four set CMYK. In PDF each component ranges from 0 to
    /// 1.
    /// </summary>
    public void SetColor(double r, double g, double b)
    {
      _doc.SetColor(r, g, b);
    }

    public void SetColor(double c, double m, double y, double k)
    {
      _doc.SetColor(c, m, y, k);
    }

    public void SetFillAlpha(double alpha)
    {
      _doc.SetFillAlpha(alpha);
    }

    public void SetFillColor(double r, double g, double b)
    {
      _doc.SetFillColor(r, g, b);
    }

    public void SetFont(string fontName, double fontSize, bool bold = false, bool italic = false)
    {
      _doc.SetFont(fontName, fontSize, bold, italic);
    }

    public void SetHorizontalTextScaling(double scale)
    {
      _doc.SetHorizontalTextScaling(scale);
    }

    public void SetLineWidth(double w)
    {
      _doc.SetLineWidth(w);
    }

    public void SetMiterLimit(double ml)
    {
      _doc.SetMiterLimit(ml);
    }

    public void SetStrokeAlpha(double alpha)
    {
      _doc.SetStrokeAlpha(alpha);
    }

    /// <summary>
    /// The path is closed before stroking unless false is passed.
    /// </summary>
    public void Stroke(bool close = true)
    {
      _doc.Stroke(close);
    }

    /// <summary>
    /// The six values form a PDF transformation matrix [a b c d e f], combined with the current
    /// one.
    /// </summary>
    public void Transform(double a, double b, double c, double d, double e, double f)
    {
      _doc.Transform(a, b, c, d, e, f);
    }

    public void Translate(double x, double y)
    {
      _doc.Translate(x, y);
    }
  }
}
