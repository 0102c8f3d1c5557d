/*
 * Adapts OxyPlot's rendering calls to the PDF drawing context held in _context, so a plot model
 * can be drawn into a PDF. Each override converts OxyPlot screen points, colours, rectangles,
 * sizes and alignments into their PDF counterparts through small private helpers, then forwards
 * the call. Font weights are reduced to a bold flag before text is drawn or measured. Clipping
 * goes through the SetClip and ResetClip overrides that the base class invokes.
 */
using OxyPlot;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.OxyPlot;
using CYMENIA.PDF;
using PdfRenderContext = CYMENIA.PDF.PdfRenderContext;

namespace CYMENIA.OxyPlot.PDF
{
    public class OxyPlotPdfRenderContext : ClippingRenderContext
    {
        /// <summary>
        /// Every drawing, measuring and clipping call is forwarded to this context; it is not
        /// null-checked, so a null context makes the first forwarded call throw.
        /// </summary>
        PdfRenderContext _context;

        public OxyPlotPdfRenderContext(PdfRenderContext context)
        {
            this._context = context;
        }

        public override void DrawLine(IList<global::OxyPlot.ScreenPoint> points, global::OxyPlot.OxyColor stroke, double thickness, global::OxyPlot.EdgeRenderingMode edgeRenderingMode, double[] dashArray, global::OxyPlot.LineJoin lineJoin)
        {
            // Points are copied into a new list of PdfScreenPoint with X and Y unchanged; only
            // colour and thickness go with them.
            _context.DrawLine(
                points.Select(x => new PdfScreenPoint(x.X, x.Y)).ToList(),
                PdfColor(stroke),
                thickness
            );
        }

        public override void DrawPolygon(IList<global::OxyPlot.ScreenPoint> points, global::OxyPlot.OxyColor fill, global::OxyPlot.OxyColor stroke, double thickness, global::OxyPlot.EdgeRenderingMode edgeRenderingMode, double[] dashArray, global::OxyPlot.LineJoin lineJoin)
        {
            // Fill and stroke are converted separately, so a fully transparent fill keeps alpha 0
            // in its PDF colour.
            _context.DrawPolygon(
                points.Select(x => new PdfScreenPoint(x.X, x.Y)).ToList(),
                PdfColor(fill),
                PdfColor(stroke),
                thickness
            );
        }

        public override void DrawText(global::OxyPlot.ScreenPoint p, string text, global::OxyPlot.OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, global::OxyPlot.HorizontalAlignment halign, global::OxyPlot.VerticalAlignment valign, global::OxyPlot.OxySize? maxSize)
        {
            // Font weight becomes a bold flag: weights above 500, such as 600 or 700, give bold,
            // while 500 and the normal 400 stay regular.
            DrawText(
                p,
                text,
                fill,
                fontFamily,
                fontSize,
                fontWeight > 500,
                rotate,
                halign,
                valign,
                maxSize
            );
        }

        /// <summary>
        /// Overload taking the bold flag directly; the weight-based override funnels into it.
        /// </summary>
        public void DrawText(global::OxyPlot.ScreenPoint p, string text, global::OxyPlot.OxyColor fill, string fontFamily, double fontSize, bool isBold, double rotate, global::OxyPlot.HorizontalAlignment halign, global::OxyPlot.VerticalAlignment valign, global::OxyPlot.OxySize? maxSize)
        {
            // The limit stays null when OxyPlot supplies none; otherwise its width and height are
            // copied over.
            PdfSize? maxSizePdf = null;
            if (maxSize.HasValue)
            {
                maxSizePdf = new PdfSize(maxSize.Value.Width, maxSize.Value.Height);
            }

            // Argument order differs from OxyPlot's: alignments come before the bold flag and
            // rotation, and font family goes last.
            _context.DrawText(
                 new PdfScreenPoint(p.X, p.Y),
                 text,
                 PdfColor(fill),
                 fontSize,
                 Alignment(halign),
                 Alignment(valign),
                 isBold,
                 rotate,
                 maxSizePdf,
                 fontFamily
            );
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            // Applies the same above-500 rule as DrawText, so measured and drawn text agree on
            // boldness.
            return MeasureText(text, fontFamily, fontSize, fontWeight > 500);
        }

        public OxySize MeasureText(string text, string fontFamily, double fontSize, bool isBold)
        {
            // Measurement comes from the same PDF context that draws the text.
            var size = _context.MeasureText(text, fontFamily, fontSize, isBold);
            return new OxySize(size.Width, size.Height);
        }

        public override void DrawEllipse(global::OxyPlot.OxyRect rect, global::OxyPlot.OxyColor fill, global::OxyPlot.OxyColor stroke, double thickness, global::OxyPlot.EdgeRenderingMode edgeRenderingMode)
        {
            _context.DrawEllipse(
                PdfRect(rect),
                PdfColor(fill),
                PdfColor(stroke),
                thickness
            );
        }

        /// <summary>
        /// Keeps the top-left corner plus the size; for example, Left 10, Top 20, Width 30, Height
        /// 40 becomes (10, 20, 30, 40).
        /// </summary>
        private PdfRect PdfRect(OxyRect r)
        {
            return new PdfRect(r.Left, r.Top, r.Width, r.Height);
        }

        /// <summary>
        /// Channels are passed in A, R, G, B order; for example, half-transparent red arrives as
        /// (128, 255, 0, 0).
        /// </summary>
        private PdfColor PdfColor(OxyColor c)
        {
            return new PdfColor(c.A, c.R, c.G, c.B);
        }

        private PdfHorizontalAlignment Alignment(HorizontalAlignment value)
        {
            switch (value)
            {
                case HorizontalAlignment.Left: return PdfHorizontalAlignment.Left;
                case HorizontalAlignment.Right: return PdfHorizontalAlignment.Right;
                // Center and any value outside the enum fall through to Center.
                case HorizontalAlignment.Center:
                default: return PdfHorizontalAlignment.Center;
            }
        }

        private PdfVerticalAlignment Alignment(VerticalAlignment value)
        {
            switch (value)
            {
                case VerticalAlignment.Top: return PdfVerticalAlignment.Top;
                case VerticalAlignment.Bottom: return PdfVerticalAlignment.Bottom;
                // OxyPlot's Middle maps to the PDF layer's Middle; unknown values also centre.
                case VerticalAlignment.Middle:
                default: return PdfVerticalAlignment.Middle;
            }
        }
        /// <summary>
        /// The clip rectangle is converted the same way as ellipse bounds before it is handed to
        /// the PDF context.
        /// </summary>
        protected override void SetClip(OxyRect rect)
        {
            _context.SetClip(PdfRect(rect));
        }

        /// <summary>
        /// Clears the clip on the PDF context, so later shapes are drawn unclipped.
        /// </summary>
        protected override void ResetClip()
        {
            _context.ResetClip();
        }
    }
}
