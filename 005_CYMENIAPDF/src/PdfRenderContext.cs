/*
 * Wraps an IPdfDocument in a drawing API that takes top-down coordinates, adds a settable offset
 * to them and flips y against the page height before each document call. Colors arrive as 0–255
 * channels and are scaled to fractions, while font sizes and line widths are scaled by 72/96.
 * Primitive methods for ellipses, lines, polygons, rectangles, text, images and clips feed
 * higher-level helpers: wrapped and justified text, rounded and titled boxes, data cells and
 * embedded plots. Text, image and clip calls bracket their changes in SaveState/RestoreState, and
 * each SetClip must be paired with ResetClip. Document must be set before any drawing call.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.PDF
{
    /// <summary>
    /// Holds the target document and the current drawing offset; colors, fonts and line widths are
    /// not cached here, so each draw call sets them on the document again.
    /// </summary>
    public class PdfRenderContext
    {
        #region Public Constants
        public const double Rotate = 0;
        public const double RowHeight = 25;
        /// <summary>
        /// With the 25 row height this is 12.5, and ThreeQuartersRowHeight is 18.75.
        /// </summary>
        public const double HalfRowHeight = RowHeight / 2.0;
        public static readonly double ThreeQuartersRowHeight = RowHeight * 3.0 / 4.0;
        public const double TextMargin = 5;
        /// <summary>
        /// DrawMultilineText uses this as a fraction of the line width: a Fill line whose spare
        /// space is more than 35% of that width is drawn left-aligned instead of justified.
        /// </summary>
        public const double Margin = 0.35;
        #endregion Public Constants

        /// <summary>
        /// Added to the x and y of each shape, text, image and clip placed by this class, so
        /// callers can draw in local coordinates.
        /// </summary>
        private PdfScreenPoint offset;

        public double XMargin, YMargin;    // margins
        public double FuncPw, FuncPh;      // plot size
        public double ThirdPw, FourthPw,   // plot size fractions
                    FifthPw, EighthPw,
                    TenthPw, TwentyPw;

        /// <summary>
        /// Color of the label text in the title-box and title-line helpers; the patch behind the
        /// label is always white.
        /// </summary>
        public PdfColor DefaultTitleColor = PdfColors.Black;

        public PdfRenderContext()
        {
            offset = new PdfScreenPoint(0, 0);
        }

        /// <summary>
        /// Only this class or a subclass can set it, and the drawing methods use it without a null
        /// check.
        /// </summary>
        public IPdfDocument Document { get; protected set; }

        /// <summary>
        /// Read from the document on each access rather than stored.
        /// </summary>
        public double PageWidth { get { return Document.PageWidth; } }
        public double PageHeight { get { return Document.PageHeight; } }

        public static string FontFamily { get { return string.Empty; } }

        #region Public Methods
        /// <summary>
        /// Replaces the offset rather than adding to it; DrawGraph uses it to place a plot and then
        /// sets it to (0,0).
        /// </summary>
        public void SetOffset(PdfScreenPoint offset) { this.offset = offset; }

        /// <summary>
        /// Sets the stroke color: each 0–255 channel, alpha included, is divided by 255, so 128
        /// becomes about 0.502.
        /// </summary>
        public void SetColor(PdfColor c)
        {
            Document.SetColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            Document.SetStrokeAlpha(c.A / 255.0);
        }

        /// <summary>
        /// Fill counterpart of SetColor, with the same scaling of channels and alpha.
        /// </summary>
        public void SetFillColor(PdfColor c)
        {
            Document.SetFillColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            Document.SetFillAlpha(c.A / 255.0);
        }

        /// <summary>
        /// Strokes only when the stroke is visible and thickness is above 0, fills only when the
        /// fill is visible, and returns without touching the document when neither holds.
        /// </summary>
        public void DrawEllipse(PdfRect rect, PdfColor fill, PdfColor stroke, double thickness = 0)
        {
            bool doStroke = stroke.IsVisible() && thickness > 0.0;
            bool doFill = fill.IsVisible();

            if (!doStroke && !doFill) return;

            // Flips y so the document gets the rectangle's bottom edge measured up from the page
            // foot; with page height 842, Bottom 100 and offset 0 this is 742.
            double y = Document.PageHeight - (rect.Bottom + offset.Y);
            // Line width and stroke color must both be on the document before the painting call
            // below.
            if (doStroke)
            {
                // Set Stroke
                SetLineWidth(thickness);
                SetColor(stroke);
                // Set Fill
                if (doFill)
                {
                    SetFillColor(fill);
                    // The final true asks the document to fill as well as stroke, and it is passed
                    // only in this branch where both are visible.
                    Document.DrawEllipse(offset.X + rect.Left, y, rect.Width, rect.Height, true);
                }
                else
                    Document.DrawEllipse(offset.X + rect.Left, y, rect.Width, rect.Height, false);
            }
            else
            {
                SetFillColor(fill);
                Document.FillEllipse(offset.X + rect.Left, y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// Always strokes, with no visibility or zero-width check, unlike the shape methods; pen
        /// thickness goes through the same 72/96 scaling as other line widths.
        /// </summary>
        public void DrawLine(double x, double y, double x2, double y2, PdfPen pen)
        {
            SetColor(pen.Color);
            SetLineWidth(pen.Thickness);

            double pageHeight = Document.PageHeight;
            Document.MoveTo(offset.X + x, pageHeight - (y + offset.Y));
            Document.LineTo(offset.X + x2, pageHeight - (y2 + offset.Y));
            Document.Stroke(false);
        }

        /// <summary>
        /// Strokes an open polyline through the points in order; the list needs at least one entry
        /// because points[0] is read unconditionally, and a single point only moves the pen.
        /// </summary>
        public void DrawLine(IList<PdfScreenPoint> points, PdfColor stroke, double thickness = 0, bool aliased = false)
        {
            // Set Stroke
            SetColor(stroke);
            // Set Line Width
            SetLineWidth(thickness);

            double pageHeight = Document.PageHeight;
            Document.MoveTo(offset.X + points[0].X, pageHeight - (points[0].Y + offset.Y));
            for (int i = 1; i < points.Count; i++)
                Document.LineTo(offset.X + points[i].X, pageHeight - (points[i].Y + offset.Y));

            Document.Stroke(false);
        }

        /// <summary>
        /// Builds the whole path first, then paints it the same way DrawEllipse chooses: stroke and
        /// fill, stroke only, or fill only, and nothing if neither is visible. The list needs at
        /// least one point.
        /// </summary>
        public void DrawPolygon(IList<PdfScreenPoint> points, PdfColor fill, PdfColor stroke, double thickness = 0, bool aliased = false)
        {
            bool doStroke = stroke.IsVisible() && thickness > 0.0;
            bool doFill = fill.IsVisible();
            if (!doStroke && !doFill) return;

            double pageHeight = Document.PageHeight;
            Document.MoveTo(offset.X + points[0].X, pageHeight - (points[0].Y + offset.Y));
            for (int i = 1; i < points.Count; i++)
                Document.LineTo(offset.X + points[i].X, pageHeight - (points[i].Y + offset.Y));

            if (doStroke)
            {
                // Set Stroke
                SetColor(stroke);
                // Set Line Width
                SetLineWidth(thickness);
                // Set Fill
                if (doFill)
                {
                    SetFillColor(fill);
                    Document.FillAndStroke(true, false);
                }
                else
                    Document.Stroke(true);
            }
            else
            {
                SetFillColor(fill);
                Document.Fill(false);
            }
        }

        /// <summary>
        /// Same stroke/fill decision and y flip as DrawEllipse; DrawRoundedRectangle and the title
        /// and data-cell helpers build on it.
        /// </summary>
        public void DrawRectangle(PdfRect rect, PdfColor fill, PdfColor stroke, double thickness = 0)
        {
            bool doStroke = stroke.IsVisible() && thickness > 0.0;
            bool doFill = fill.IsVisible();
            if (!doStroke && !doFill) return;

            double y = Document.PageHeight - (rect.Bottom + offset.Y);
            if (doStroke)
            {
                // Set Stroke
                SetLineWidth(thickness);
                SetColor(stroke);
                // Set Fill
                if (doFill)
                {
                    SetFillColor(fill);
                    Document.DrawRectangle(offset.X + rect.Left, y, rect.Width, rect.Height, true);
                }
                else
                    Document.DrawRectangle(offset.X + rect.Left, y, rect.Width, rect.Height, false);
            }
            else
            {
                SetFillColor(fill);
                Document.FillRectangle(offset.X + rect.Left, y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// Only reorders the arguments for the main overload and passes no italic flag.
        /// </summary>
        public void DrawText(PdfScreenPoint p, string text, PdfColor fill, string fontFamily, double fontSize, bool isBold, double rotate, PdfHorizontalAlignment halign, PdfVerticalAlignment valign, PdfSize? maxSize)
        {
            DrawText(p, text, fill, fontSize, halign, valign, isBold, rotate, maxSize, fontFamily);
        }

        public void DrawText(double x, double y, string text, PdfColor fill, double fontSize, PdfHorizontalAlignment halign, PdfVerticalAlignment valign, bool isBold = false, double rotate = 0.0, PdfSize? maxSize = null, string fontFamily = null, bool isItalic = false)
        {
            DrawText(new PdfScreenPoint(x, y), text, fill, fontSize, halign, valign, isBold, rotate, maxSize, fontFamily, isItalic);
        }

        /// <summary>
        /// Draws text anchored at p: the anchor is offset and flipped to the page, the text is
        /// optionally rotated about it, and the measured box is shifted by the alignment.
        /// Everything happens inside a saved graphics state, so the font, fill color, transforms
        /// and clip do not carry over to later calls.
        /// </summary>
        public void DrawText(PdfScreenPoint p, string text, PdfColor fill, double fontSize, PdfHorizontalAlignment halign, PdfVerticalAlignment valign, bool isBold = false, double rotate = 0.0, PdfSize? maxSize = null, string fontFamily = null, bool isItalic = false)
        {
            p = new PdfScreenPoint(p.X + offset.X, p.Y + offset.Y);
            Document.SaveState();

            // A null or empty fontFamily falls back to FontFamily, and the size is scaled by
            // 72/96, so 16 becomes 12.
            Document.SetFont(string.IsNullOrEmpty(fontFamily) ? FontFamily : fontFamily, fontSize / 96.0 * 72.0, isBold, isItalic);
            SetFillColor(fill);
            double width, height;
            Document.MeasureText(text, out width, out height);
            // maxSize can only shrink the measured box, and a negative limit clamps to 0; because
            // the box later becomes the clip, text beyond it is cut off rather than rescaled.
            if (maxSize.HasValue)
            {
                if (width > maxSize.Value.Width)  width  = Math.Max(maxSize.Value.Width,  0);
                if (height > maxSize.Value.Height) height = Math.Max(maxSize.Value.Height, 0);
            }

            // Left leaves dx at 0, while Center and Right pull the box back by half or all of its
            // width; a width of 80 with Center gives dx -40.
            double dx = 0;
            if (halign == PdfHorizontalAlignment.Center)
                dx = -width / 2.0;
            if (halign == PdfHorizontalAlignment.Right)
                dx = -width;

            // In the flipped document space, Top moves the box down by its full height so p is its
            // upper edge, Middle centres it on p, and any other value leaves p on its lower edge.
            double dy = 0;
            if (valign == PdfVerticalAlignment.Middle)
                dy = -height / 2.0;
            if (valign == PdfVerticalAlignment.Top)
                dy = -height;

            double y = Document.PageHeight - p.Y;
            Document.Translate(p.X, y);

            // Near-zero angles are skipped, and the angle is negated because the y axis was
            // flipped; it is applied before the alignment shift so the text turns around the
            // anchor rather than around the box corner.
            if (Math.Abs(rotate) > 0.000001)
                Document.Rotate(-rotate);

            Document.Translate(dx, dy);
            // The clip is set in the rotated frame, so it turns with the text.
            Document.SetClippingRectangle(0, 0, width, height, false);
            Document.DrawText(0, 0, text);
            Document.RestoreState();
        }

        /// <summary>
        /// Changes the document's current font as a side effect, outside any saved state, and
        /// passes fontFamily through with no fallback; DrawMultilineText and the title helpers use
        /// it for layout.
        /// </summary>
        public PdfSize MeasureText(string text, string fontFamily, double fontSize, bool isBold)
        {
            Document.SetFont(fontFamily, fontSize / 96.0 * 72.0, isBold);
            double width, height;
            Document.MeasureText(text, out width, out height);
            return new PdfSize(width, height);
        }

        /// <summary>
        /// Opens a saved state that only ResetClip closes, so each call needs exactly one matching
        /// ResetClip or later drawing stays clipped; nested calls nest the clips. It always returns
        /// true.
        /// </summary>
        public bool SetClip(PdfRect rect)
        {
            Document.SaveState();
            Document.SetClippingRectangle(offset.X + rect.Left,
                                          Document.PageHeight - (offset.Y + rect.Bottom),
                                          rect.Width,
                                          rect.Height, false);
            return true;
        }

        public void ResetClip()
        {
            Document.RestoreState();
        }

        /// <summary>
        /// Loads the image from path through the document and hands it to the overload below.
        /// </summary>
        public double DrawImageSetWidth(string path, double destWidth, double x, double y, PdfHorizontalAlignment hAlign, PdfVerticalAlignment vAlign)
        {
            IPdfImage image = Document.CreateImage(path);
            return DrawImageSetWidth(image, destWidth, x, y, hAlign, vAlign);
        }

        /// <summary>
        /// Scales the image to destWidth, keeps its aspect ratio and returns the resulting height;
        /// a 200x100 image at width 50 is drawn 25 high and 25 is returned. Center and Middle shift
        /// the box by half its size, while other alignments leave x and y as its left and top
        /// edges. A null image draws nothing and returns 0.
        /// </summary>
        public double DrawImageSetWidth(IPdfImage image, double destWidth, double x, double y, PdfHorizontalAlignment hAlign = PdfHorizontalAlignment.Left, PdfVerticalAlignment vAlign = PdfVerticalAlignment.Top)
        {
            if (image == null)
                return 0;

            double aspectRatio = (double)image.Width / (double)image.Height;
            double destHeight = destWidth / aspectRatio;

            double destX = x;

            if (hAlign == PdfHorizontalAlignment.Center)
                destX = x - destWidth / 2.0;

            double destY = y;

            if (vAlign == PdfVerticalAlignment.Middle)
                destY = y - destHeight / 2.0;

            DrawImage(image, 0, 0, image.Width, image.Height, destX, destY, destWidth, destHeight);
            return destHeight;
        }

        public double DrawImageSetHeight(string path, double destHeight, double x, double y, PdfHorizontalAlignment hAlign, PdfVerticalAlignment vAlign)
        {
            IPdfImage image = Document.CreateImage(path);
            return DrawImageSetHeight(image, destHeight, x, y, hAlign, vAlign);
        }

        /// <summary>
        /// Mirror of DrawImageSetWidth: the height is fixed and the width follows the ratio and is
        /// returned, so a 200x100 image at height 50 gives width 100.
        /// </summary>
        public double DrawImageSetHeight(IPdfImage image, double destHeight, double x, double y, PdfHorizontalAlignment hAlign, PdfVerticalAlignment vAlign)
        {
            if (image == null)
                return 0;

            double aspectRatio = (double)image.Width / (double)image.Height;
            double destWidth = destHeight * aspectRatio;

            double destX = x;
            if (hAlign == PdfHorizontalAlignment.Center)
                destX = x - destWidth / 2.0;

            double destY = y;
            if (vAlign == PdfVerticalAlignment.Middle)
                destY = y - destHeight / 2.0;

            DrawImage(image, 0, 0, image.Width, image.Height, destX, destY, destWidth, destHeight);
            return destWidth;
        }

        /// <summary>
        /// Shrinks the image to fit within boundsWidth x boundsHeight, first by width and then by
        /// height, truncating to whole units each time; it never enlarges. A 250x157 image in
        /// 100x100 bounds becomes 100x62 (62.8 truncated), and 62 then already fits the height.
        /// </summary>
        public void DrawImageSetBounds(IPdfImage image, double boundsWidth, double boundsHeight, double x, double y, PdfHorizontalAlignment hAlign, PdfVerticalAlignment vAlign)
        {
            if (image == null)
                return;

            double width = image.Width;
            double height = image.Height;

            // Zero-sized images are skipped before any ratio is taken.
            if (Math.Abs(width) < Double.Epsilon || Math.Abs(height) < Double.Epsilon) return;

            if (width > boundsWidth)
            {
                double ratio = (double)boundsWidth / (double)width;
                width = (int)(width * ratio);
                height = (int)(height * ratio);
            }

            if (height > boundsHeight)
            {
                double ratio = (double)boundsHeight / (double)height;
                width = (int)(width * ratio);
                height = (int)(height * ratio);
            }

            double destX = x;
            if (hAlign == PdfHorizontalAlignment.Center)
                destX = x - width / 2.0;

            double destY = y;
            if (vAlign == PdfVerticalAlignment.Middle)
                destY = y - height / 2.0;

            // Truncation can shrink a thin image to zero in one dimension, and such an image is
            // not drawn.
            if (Math.Abs(width) < Double.Epsilon || Math.Abs(height) < Double.Epsilon) return;

            DrawImage(image, 0, 0, image.Width, image.Height, destX, destY, width, height);
        }

        /// <summary>
        /// Draws the source rectangle (srcX, srcY, srcWidth, srcHeight) into the destination box:
        /// the whole image is placed and scaled so the chosen part lands exactly on the box, and a
        /// clip to the box hides the rest.
        /// </summary>
        public void DrawImage(IPdfImage image,
                                double srcX, double srcY,
                                double srcWidth, double srcHeight,
                                double destX, double destY,
                                double destWidth, double destHeight)
        {
            if (image == null) return;
            destX += offset.X;
            destY += offset.Y;

            Document.SaveState();

            // For a 100-wide image with srcX 50 and srcWidth 50 drawn 200 wide, the full image
            // becomes 400 wide and starts 200 left of destX, so its right half fills the box.
            double realDestX = destX - (srcX / srcWidth * destWidth);
            double realDestWidth = (image.Width / srcWidth * destWidth);

            double realDestY = destY - (srcY / srcHeight * destHeight);
            double realDestHeight = (image.Height / srcHeight * destHeight);

            // Both the clip and the translation flip y by the page height, using the bottom edge
            // of the box and of the full image.
            Document.SetClippingRectangle(destX, Document.PageHeight - (destY + destHeight), destWidth, destHeight, false);

            Document.Translate(realDestX, Document.PageHeight - (realDestY + realDestHeight));
            // The document draws the image into the space scaled to the full image's target size.
            Document.Scale(realDestWidth, realDestHeight);
            Document.DrawImage(image);

            Document.RestoreState();
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Line widths use the same 72/96 scaling as font sizes, so a thickness of 4 becomes 3.
        /// </summary>
        private void SetLineWidth(double thickness)
        {
            Document.SetLineWidth(thickness / 96.0 * 72.0);
        }
        #endregion Private Methods

        #region Non Derived Methods
        /// <summary>
        /// Separator used to split a finished line back into words for justification.
        /// </summary>
        private static readonly char[] splitChars = new char[] { ' ' };

        /// <summary>
        /// How DrawMultilineText lays out each line: Start draws it left-aligned, and Fill spreads
        /// its words across the width.
        /// </summary>
        public enum LineStretch
        {
            Start,
            Fill
        }

        /// <summary>
        /// Word-wraps text into rect and draws it line by line in stroke (black when default) until
        /// the words or the rect height run out. It returns a y just below the last line placed, or
        /// below the line rejected for crossing rect.Bottom; empty text returns rect.Top. Newlines
        /// become spaces, so they do not force breaks.
        /// </summary>
        public double DrawMultilineText(string text, double fontSize, PdfRect rect,
                                        double xTextMargin, double yTextMargin,
                                        bool isBold = false, PdfColor stroke = default(PdfColor),
                                        LineStretch stretch = LineStretch.Start)
        {
            // Empty
            if (string.IsNullOrEmpty(text))
                return rect.Top;

            // Splitting on single spaces keeps empty words for repeated spaces; each adds a space
            // to the built line, which preserves leading indentation such as the one
            // DrawDataCellMultiline adds.
            string[] words = text.Replace('\n', ' ').Split(' ');
            if (words.Length == 0)
                return rect.Top;

            if (stroke == default(PdfColor))
                stroke = PdfColors.Black;

            int lineNum = 0;
            // Width left for one line after the left and right margins.
            double strWidth = rect.Width - xTextMargin * 2;
            int line = 0;
            int wordIdx = 0;
            PdfSize strSize = default(PdfSize);
            double y = 0;
            while (wordIdx < words.Length)
            {
                // Index of the first word of the line being built.
                lineNum = wordIdx;

                bool isLast = false;
                string str = string.Empty;
                // Adds words with a trailing space and re-measures after each, stopping once the
                // line reaches the available width or the words run out (isLast). The word that
                // made the line reach the width is still in str at this point.
                do
                {
                    if (wordIdx >= words.Length)
                    {
                        isLast = true;
                        break;
                    }
                    str += words[wordIdx] + " ";
                    wordIdx++;
                    strSize = MeasureText(str, FontFamily, fontSize, isBold);
                } while (strSize.Width < strWidth);

                // A zero size from the measurement ends the layout.
                if (strSize.Equals(default(PdfSize)))
                    break;

                // based on fontsize leave reasonable space between lines
                double leading = strSize.Height / 5.0;

                bool doesntFit = strSize.Width >= strWidth && isLast;
                isLast = isLast || (wordIdx - lineNum == 0);

                string lastWord = string.Empty;
                // When the words ran out, wordIdx steps back to the last word and lastWord copies
                // it from the end of str, before its trailing space; it is removed from str only
                // when doesntFit is set.
                if (isLast)
                {
                    wordIdx--;
                    int lwLen = words[wordIdx].Length;
                    lastWord = str.Substring(str.Length - lwLen - 1, lwLen);
                    if (doesntFit)
                        str = str.Remove(str.Length - lwLen - 1, lwLen);
                }
                else if (wordIdx - lineNum > 1)
                {
                    // A line of two or more words drops its overflowing last word and steps
                    // wordIdx back, so that word starts the next line. With width 100, if 'A B '
                    // measures 80 and 'A B C ' measures 110, this line draws 'A B' and C opens the
                    // next. A single word wider than the line stays on it alone.
                    wordIdx--;
                    int tempId = words[wordIdx].Length;
                    str = str.Remove(str.Length - tempId - 1, tempId);
                }

                // Line tops advance by the line height plus a leading of one fifth of it, so
                // height 10 gives a step of 12; a line whose bottom would pass rect.Bottom is not
                // drawn and ends the layout.
                y = rect.Top + yTextMargin + line * (strSize.Height + leading);
                if (y + strSize.Height > rect.Bottom)
                    break;

                string[] splitWords = str.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);

                // The line is re-measured after any word removal; diff is its spare width, and
                // space shares diff among the gaps between words.
                strSize = MeasureText(str, FontFamily, fontSize, isBold);
                double diff = strWidth - strSize.Width;
                double space = diff / (splitWords.Length - 1d);

                // Start, or a line with more than Margin (35%) of its width spare, is drawn as one
                // left-aligned string; otherwise each word gets its own x. With width 200 and a
                // 160-wide line, 40 is spare (20%), so under Fill its 5 words get 10 extra units
                // in each of the 4 gaps.
                if (stretch == LineStretch.Start || diff / strWidth > Margin)
                {
                    PdfScreenPoint tp = new PdfScreenPoint(rect.Left + xTextMargin, y);
                    DrawText(tp, str, stroke, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top, isBold);
                }
                else
                {
                    double xl = 0;
                    foreach (string st in splitWords)
                    {
                        string t = st + " ";
                        PdfScreenPoint tp = new PdfScreenPoint(rect.Left + xTextMargin + xl, y);
                        DrawText(tp, t, stroke, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top, isBold);
                        strSize = MeasureText(t, FontFamily, fontSize, isBold);
                        // Each step is the word's measured width, trailing space included, plus
                        // the shared extra.
                        xl += strSize.Width + space;
                    }
                }

                // A last line that fitted ends the loop; otherwise lastWord is drawn on its own
                // line below, subject to the same bottom check.
                if (isLast)
                {
                    if (!doesntFit)
                        break;
                    y += strSize.Height + leading;
                    if (y + strSize.Height > rect.Bottom)
                        break;
                    PdfScreenPoint tp = new PdfScreenPoint(rect.Left + xTextMargin, y);
                    DrawText(tp, lastWord, stroke, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top, isBold);
                    break;
                }
                line++;

            } // end of while

            // strSize is the last text measured, which for a justified line is its final word.
            return y + strSize.Height;
        }

        /// <summary>
        /// Draws each rectangle with the same fill, stroke and thickness; an empty list draws
        /// nothing.
        /// </summary>
        public void DrawRectangles(IList<PdfRect> rectangles, PdfColor fill, PdfColor stroke, double thickness)
        {
            foreach (PdfRect rect in rectangles)
                DrawRectangle(rect, fill, stroke, thickness);
        }

        /// <summary>
        /// Virtual, so a subclass can change how DrawRoundedRectangle draws its corner circles.
        /// </summary>
        public virtual void DrawEllipses(IList<PdfRect> rectangles, PdfColor fill, PdfColor stroke, double thickness)
        {
            foreach (PdfRect rect in rectangles)
                DrawEllipse(rect, fill, stroke, thickness);
        }

        /// <summary>
        /// Combinable corner flags for DrawRoundedRectangle. All is a bit of its own (16), not the
        /// union of the other four; setting the four corner bits (15) gives the same drawing
        /// through the per-corner branch. None, the default, draws a plain rectangle.
        /// </summary>
        [Flags]
        public enum RoundedRectangleCorners
        {
            None = 0, // No corner  
            TopLeft = 1, // Top-left corner  
            TopRight = 2, // Top-right corner  
            BottomLeft = 4, // Bottom-left corner  
            BottomRight = 8, // Bottom-right corner  
            All = 16 // All corners  
        }

        public void DrawRoundedRectangle(PdfRect rc, double cornerDiameter,
                                         PdfColor fill, PdfColor stroke, double strokeThickness = 0, RoundedRectangleCorners corners = default(RoundedRectangleCorners))
        {
            DrawRoundedRectangle(rc.Left, rc.Top, rc.Width, rc.Height, cornerDiameter,
                                 fill, stroke, strokeThickness, corners);
        }

        /// <summary>
        /// Builds the rounded box from pieces: a stroked and filled circle for each rounded corner,
        /// then unstroked bands covering everything but the four corner squares so only each
        /// circle's outer quarter stays visible. Square patches fill unrounded corners, a filled
        /// inner ellipse follows, and four edge lines run between the corner curves. cornerDiameter
        /// is a diameter, and radius is half of it.
        /// </summary>
        public void DrawRoundedRectangle(double x, double y, double width, double height, double cornerDiameter,
                                PdfColor fill, PdfColor stroke, double strokeThickness = 0, RoundedRectangleCorners corners = default(RoundedRectangleCorners))
        {

            // Half the stroke thickness, rounded down via conversion to int  
            int halfThickness = (int)(strokeThickness / 2);
            // The box is inset by that half stroke so the stroke stays inside the given bounds;
            // thickness 3 gives an inset of 1 on each side and a box 2 smaller in width and
            // height.
            int strokeDiameter = halfThickness == 0 ? 0 : halfThickness * 2;

            x += halfThickness;
            y += halfThickness;
            width -= strokeDiameter;
            height -= strokeDiameter;

            double radius = cornerDiameter / 2;
            double curveTopLeft = 0.0, curveTopRight = 0.0,
                   curveBottomLeft = 0.0, curveBottomRight = 0.0;
            // HasFlag(All) tests only the 16 bit; without it, each corner is checked on its own.
            if (corners.HasFlag(RoundedRectangleCorners.All))
                curveTopLeft = curveTopRight = curveBottomLeft = curveBottomRight = cornerDiameter;
            else
            {
                // Determine which corners to curve  
                if (corners.HasFlag(RoundedRectangleCorners.TopLeft))
                    curveTopLeft = cornerDiameter;
                if (corners.HasFlag(RoundedRectangleCorners.TopRight))
                    curveTopRight = cornerDiameter;
                if (corners.HasFlag(RoundedRectangleCorners.BottomLeft))
                    curveBottomLeft = cornerDiameter;
                if (corners.HasFlag(RoundedRectangleCorners.BottomRight))
                    curveBottomRight = cornerDiameter;
            }

            // If rounding no corners, just draw a rectangle and return; otherwise we'll draw the corners  
            if (curveTopLeft < Double.Epsilon && curveTopRight < Double.Epsilon
                                            && curveBottomLeft < Double.Epsilon && curveBottomRight < Double.Epsilon)
            {
                // Uses the inset box, so the outline sits half a stroke inside the original
                // bounds.
                DrawRectangle(new PdfRect(x, y, width, height), fill, stroke, strokeThickness);
                return;
            }

            // Draw the corner ellipses  
            var ellipses = new List<PdfRect>();
            // Each circle sits in its corner, with its cornerDiameter-sided bounding square
            // touching both adjacent edges.
            if (curveTopLeft > 0)
                ellipses.Add(new PdfRect(x, y, cornerDiameter, cornerDiameter));

            if (curveTopRight > 0)
                ellipses.Add(new PdfRect(x + width - cornerDiameter, y, cornerDiameter, cornerDiameter));

            if (curveBottomLeft > 0)
                ellipses.Add(new PdfRect(x, y + height - cornerDiameter, cornerDiameter, cornerDiameter));

            if (curveBottomRight > 0)
                ellipses.Add(new PdfRect(x + width - cornerDiameter, y + height - cornerDiameter, cornerDiameter, cornerDiameter));

            DrawEllipses(ellipses, fill, stroke, strokeThickness);

            // A tall band between the left and right circle centres and a wide band between the
            // top and bottom ones; together they cover all but the four radius-sized corner
            // squares and hide the inner arcs of the corner circles.
            var rectangles = new List<PdfRect>
            {
                new PdfRect(x + radius, y, width - cornerDiameter, height),
                new PdfRect(x, y + radius, width, height - cornerDiameter)
            };

            // If any of these are 0, the corners won't be rounded, and instead rectangles should be drawn  
            if (curveTopLeft < Double.Epsilon)
                rectangles.Add(new PdfRect(x, y, radius, radius));

            if (curveTopRight < Double.Epsilon)
                rectangles.Add(new PdfRect(x + width - radius, y, radius, radius));

            if (curveBottomLeft < Double.Epsilon)
                rectangles.Add(new PdfRect(x, y + height - radius, radius, radius));

            if (curveBottomRight < Double.Epsilon)
                rectangles.Add(new PdfRect(x + width - radius, y + height - radius, radius, radius));

            // The bands and patches are fill-only, with a transparent stroke and zero width, so
            // they add no outlines.
            DrawRectangles(rectangles, fill, PdfColors.Transparent, 0);

            // Fill the central part of the rectangle (corners don't need to be filled, they're ellipses)  
            var rect = new PdfRect(x + strokeThickness, y + strokeThickness,
                                   width - strokeThickness * 2, height - strokeThickness * 2);
            DrawEllipse(rect, fill, PdfColors.Transparent, 0);

            // Draw the edges via calculating displacements 
            var pen = new PdfPen(stroke, strokeThickness);
            // Each edge runs from the end of one corner curve to the start of the next: curve/2 is
            // the radius for a rounded corner and 0 for a square one, so a square corner's edge
            // reaches the box corner. The lines are drawn last, so they sit over the fills.
            DrawLine(x + curveTopLeft / 2, y, // Top  
                     x + width - curveTopRight / 2, y, pen );
            DrawLine(x + curveBottomLeft / 2, y + height, // Bottom  
                     x + width - curveBottomRight / 2, y + height, pen );
            DrawLine(x, y + curveTopLeft / 2, // Left  
                     x, y + height - curveBottomLeft / 2, pen );
            DrawLine(x + width, y + curveTopRight / 2, // Right  
                     x + width, y + height - curveBottomRight / 2, pen );
        }

        /// <summary>
        /// Overload that takes the centre as a point.
        /// </summary>
        public void DrawCircle(PdfScreenPoint center, double r, PdfColor fill, PdfColor stroke, double thickness = 0)
        {
            DrawCircle(center.X, center.Y, r, fill, stroke, thickness);
        }

        /// <summary>
        /// Draws the ellipse in the 2r square around the centre; centre (50,50) with r 10 gives the
        /// box from 40,40 to 60,60.
        /// </summary>
        public void DrawCircle(double x, double y, double r, PdfColor fill, PdfColor stroke, double thickness)
        {
            DrawEllipse(new PdfRect(x - r, y - r, r * 2, r * 2), fill, stroke, thickness);
        }

        /// <summary>
        /// Draws a box with all corners rounded, then writes text on its top edge. The label starts
        /// cornerRadius to the right of x, is vertically centred on y and sits on a white patch 2
        /// units wider than the measured text on each side, which hides the border behind it. It
        /// uses DefaultTitleColor, not stroke or fill.
        /// </summary>
        public void DrawRoundedTitleRectangle(string text, double fontSize,
                                              double x, double y,
                                              double width, double height,
                                              double cornerRadius,
                                              PdfColor fill, PdfColor stroke, double strokeThickness = 0, bool isBold = false)
        {
            DrawRoundedRectangle(x, y, width, height, cornerRadius, fill, stroke, strokeThickness, RoundedRectangleCorners.All);
            PdfSize measured = MeasureText(text, FontFamily, fontSize, isBold);
            PdfScreenPoint org = new PdfScreenPoint(x + cornerRadius, y);
            DrawRectangle(new PdfRect(org.X - 2, org.Y - measured.Height / 2, measured.Width + 4, measured.Height), PdfColors.White, PdfColors.Transparent);
            DrawText(org, text, DefaultTitleColor, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, isBold);
        }

        /// <summary>
        /// Same label as DrawRoundedTitleRectangle on a square-cornered box, placed 10 units in
        /// from the left edge.
        /// </summary>
        public void DrawTitleRectangle(string text, double fontSize,
                                       double x, double y, double width, double height,
                                       PdfColor fill, PdfColor stroke, double strokeThickness = 0, bool isBold = false)
        {
            DrawRectangle(new PdfRect(x, y, width, height), fill, stroke, strokeThickness);
            PdfSize measured = MeasureText(text, FontFamily, fontSize, isBold);
            PdfScreenPoint org = new PdfScreenPoint(x + 10, y);
            DrawRectangle(new PdfRect(org.X - 2, org.Y - measured.Height / 2, measured.Width + 4, measured.Height), PdfColors.White, PdfColors.Transparent);
            DrawText(org, text, DefaultTitleColor, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, isBold);
        }

        /// <summary>
        /// Horizontal line of the given width with the same label 10 units from x.
        /// </summary>
        public void DrawTitleLine(string text, double fontSize,
                                  double x, double y, double width, 
                                  PdfColor fill, PdfColor stroke, double strokeThickness = 0, bool isBold = false)
        {
            DrawLine(x, y, x+width, y, new PdfPen(stroke, strokeThickness));
            PdfSize measured = MeasureText(text, FontFamily, fontSize, isBold);
            PdfScreenPoint org = new PdfScreenPoint(x + 10, y);
            DrawRectangle(new PdfRect(org.X - 2, org.Y - measured.Height / 2, measured.Width + 4, measured.Height), PdfColors.White, PdfColors.Transparent);
            DrawText(org, text, DefaultTitleColor, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, isBold);
        }

        /// <summary>
        /// Bordered cell with a 1-unit stroke: the title is vertically centred on a point 5 units
        /// inside the top-left corner, and the value is right-aligned 5 units from the right edge
        /// and 4 below the cell's middle. Both texts are clipped to the cell's size, and a default
        /// background gives a transparent fill.
        /// </summary>
        public void DrawDataCell(PdfRect bounds, PdfColor stroke, string title, PdfColor titleColor, double titleSize, string text, PdfColor textColor,
                                 double textSize, bool isBold = false, PdfColor background = default(PdfColor))
        {
            DrawRectangle(bounds, background == default(PdfColor) ? PdfColors.Transparent : background, stroke, 1);
            PdfScreenPoint org = new PdfScreenPoint(bounds.Left + 5, bounds.Top + 5);
            DrawText(org, title, titleColor, titleSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, isBold, 0, bounds.Size);
            int diff = 4;
            org = new PdfScreenPoint(bounds.Right - 5, bounds.Top + bounds.Height / 2 + diff);
            DrawText(org, text, textColor, textSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle, isBold, 0, bounds.Size);
        }

        /// <summary>
        /// Variant with the title and value both centred on the cell's middle line.
        /// </summary>
        public void DrawDataCellInline(PdfRect bounds, PdfColor stroke, string title, PdfColor titleColor, double titleSize, string text, PdfColor textColor,
                                       double textSize, bool isBold = false, PdfColor background = default(PdfColor))
        {
            DrawRectangle(bounds, background == default(PdfColor) ? PdfColors.Transparent : background, stroke, 1);
            PdfScreenPoint org = new PdfScreenPoint(bounds.Left + 5, bounds.Top + bounds.Height/2);
            DrawText(org, title, titleColor, titleSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, isBold, 0, bounds.Size);
            org = new PdfScreenPoint(bounds.Right - 5, bounds.Top + bounds.Height / 2);
            DrawText(org, text, textColor, textSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle, isBold, 0, bounds.Size);
        }

        /// <summary>
        /// Title as in DrawDataCell, then the text is wrapped inside the bounds with 5-unit
        /// margins; the leading spaces indent the first wrapped line.
        /// </summary>
        public void DrawDataCellMultiline(PdfRect bounds, PdfColor stroke, string title, PdfColor titleColor, double titleSize, string text, PdfColor textColor,
                                  double textSize, bool isBold = false)
        {
            DrawRectangle(bounds, PdfColors.Transparent, stroke, 1);
            PdfScreenPoint org = new PdfScreenPoint(bounds.Left + 5, bounds.Top + 5);
            DrawText(org, title, titleColor, titleSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, isBold, 0, bounds.Size);
            text = string.Format("           {0}", text);
            DrawMultilineText(text, textSize, bounds, 5, 5, isBold, default(PdfColor), LineStretch.Start);
        }

        /// <summary>
        /// Renders a plot into a width x height area at pt: the offset moves the plot's origin to
        /// pt so it draws in local coordinates from (0,0), a clip keeps it inside the area, and
        /// Update(true) runs before Render receives this context. Zero or negative sizes and a null
        /// plot draw nothing. The offset is left at (0,0) afterwards, whatever it was before.
        /// </summary>
        public void DrawGraph(PdfScreenPoint pt, double width, double height, IPdfPlot plot)
        {
            if (height < Double.Epsilon || width < Double.Epsilon)
                return;
            if (plot == null)
                return;
            SetOffset(pt);
            PdfRect rect = new PdfRect(0, 0, width, height);
            SetClip(rect);
            plot.Update(true);
            plot.Render(this, width, height);
            ResetClip();
            SetOffset(new PdfScreenPoint(0, 0));
        }

        public void CleanUp()
        {
        }
        #endregion Non Derived Methods
    }
}
