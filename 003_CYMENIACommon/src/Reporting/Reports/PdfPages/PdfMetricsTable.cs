/*
 * Builds a grid of text cells and draws it downward from a given point: a table holds rows, a row
 * holds cells, and a cell stacks four text slots (title, second title line, content and subtitle).
 * Callers add rows with a default cell width, add cells to them, and can resize or restyle each
 * slot through the returned objects. Drawing places rows one after another by row height and cells
 * side by side by cell width, so positions come only from these sizes. A slot that is not
 * multiline places its text anchor from its alignment inside the slot's rectangle.
 */
using System.Collections.Generic;
using System.Linq;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages
{
    class PdfMetricsTable
    {
        List<PdfMetricsTableRow> _rows;
        public PdfMetricsTable()
        {
            _rows = new List<PdfMetricsTableRow>();
        }

        public IEnumerable<PdfMetricsTableRow> Rows => _rows;

        public PdfMetricsTableRow AddRow(double cellWidth)
        {
            var r = new PdfMetricsTableRow(cellWidth);
            _rows.Add(r);
            return r;
        }


        /// <summary>
        /// y moves down by each row's height, so rows never overlap. Each row needs at least one
        /// cell, because the row height uses Max over its cells and Max throws on an empty
        /// sequence.
        /// </summary>
        public void Draw(PdfRenderContext context, double x, double y)
        {
            foreach (var row in Rows)
            {
                row.Draw(context, x, y);
                y += row.Height;
            }
        }
    }

    class PdfMetricsTableRow
    {
        List<PdfMetricsTableCell> _cells;
        double _defaultCellWidth;
        public PdfMetricsTableRow(double defaultCellWidth)
        {
            _cells = new List<PdfMetricsTableCell>();
            _defaultCellWidth = defaultCellWidth;
        }

        /// <summary>
        /// The tallest cell sets the row height. With default slots every cell is 4 * 25 = 100
        /// tall.
        /// </summary>
        public double Height => Cells.Max(x => x.Height);

        public IEnumerable<PdfMetricsTableCell> Cells => _cells;

        /// <summary>
        /// Null arguments become empty strings, so every slot of a new cell has a non-null Value
        /// and gets drawn.
        /// </summary>
        public PdfMetricsTableCell AddCell(string title, string titleLine2, object content, string subtitle)
        {
            var c = new PdfMetricsTableCell(_defaultCellWidth);
            c.Title.Value = title ?? "";
            c.TitleLine2.Value = titleLine2 ?? "";
            c.Content.Value = content ?? "";
            c.SubTitle.Value = subtitle ?? "";
            _cells.Add(c);
            return c;
        }


        /// <summary>
        /// Cells are placed left to right, each starting where the previous one ended.
        /// </summary>
        public void Draw(PdfRenderContext context, double x, double y)
        {
            foreach (var cell in Cells)
            {
                cell.Draw(context, x, y);
                x += cell.Width;
            }
        }
    }

    class PdfMetricsTableCell
    {
        public PdfMetricsTableCell(double width)
        {
            this.Width = width;
            Title = new PdfMetricsTextValue();
            TitleLine2 = new PdfMetricsTextValue();
            Content = new PdfMetricsTextValue();
            SubTitle = new PdfMetricsTextValue();
        }

        public double Width { get; set; }

        /// <summary>
        /// The four slots are stacked, so the cell height is their sum. Size changes it.
        /// </summary>
        public double Height => Title.Height + TitleLine2.Height + Content.Height + SubTitle.Height;

        public PdfMetricsTextValue Title { get; }

        public PdfMetricsTextValue TitleLine2 { get; }

        public PdfMetricsTextValue Content { get; }

        public PdfMetricsTextValue SubTitle { get; }


        /// <summary>
        /// Sets all four slot heights at once and returns the cell so more calls can follow.
        /// </summary>
        public PdfMetricsTableCell Size(double titleHeight, double titleLine2Height, double contentHeight, double subtitleHeight)
        {
            Title.Height = titleHeight;
            TitleLine2.Height = titleLine2Height;
            Content.Height = contentHeight;
            SubTitle.Height = subtitleHeight;
            return this;
        }

        /// <summary>
        /// Each slot gets its own rectangle directly below the previous one, the full cell width
        /// wide.
        /// </summary>
        public void Draw(PdfRenderContext context, double x, double y)
        {
            Title.Draw(context, new PdfRect(x, y, Width, Title.Height));
            y += Title.Height;
            TitleLine2.Draw(context, new PdfRect(x, y, Width, TitleLine2.Height));
            y += TitleLine2.Height;
            Content.Draw(context, new PdfRect(x, y, Width, Content.Height));
            y += Content.Height;
            SubTitle.Draw(context, new PdfRect(x, y, Width, SubTitle.Height));
        }
    }

    class PdfMetricsTextValue
    {
        public PdfMetricsTextValue()
        {
            // Defaults: 25 points high, 12-point font, centred horizontally, top aligned, not
            // bold, single line.
            Height = 25;
            Color = PdfColors.DarkSlateGray;
            HorizontalAlignment = PdfHorizontalAlignment.Center;
            VerticalAlignment = PdfVerticalAlignment.Top;
            IsBold = false;
            IsMultiline = false;
            FontSize = 12;
        }
        public object Value { get; set; }

        public double Height { get; set; }


        public PdfColor Color;

        /// <summary>
        /// Style's fontSize default of 16 differs from the constructor's 12, and Style never
        /// changes IsMultiline or Height.
        /// </summary>
        public PdfMetricsTextValue Style(PdfColor color, double fontSize = 16, PdfHorizontalAlignment horizontalAlignment = PdfHorizontalAlignment.Center, PdfVerticalAlignment verticalAlignment = PdfVerticalAlignment.Top, bool isBold = false)
        {
            Color = color;
            FontSize = fontSize;
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            IsBold = isBold;
            return this;
        }

        public double FontSize;

        public PdfHorizontalAlignment HorizontalAlignment;

        public PdfVerticalAlignment VerticalAlignment;

        public bool IsBold;


        public bool IsMultiline;
        /// <summary>
        /// A null Value draws nothing.
        /// </summary>
        public void Draw(PdfRenderContext context, PdfRect rc)
        {
            if (Value != null)
            {
                if (IsMultiline)
                {
                    context.DrawMultilineText(Value.ToString(), FontSize, rc, 0, 0, IsBold, Color, PdfRenderContext.LineStretch.Start);
                }
                else
                {
                    // The anchor starts at the rectangle's top-left. Only Center shifts it right
                    // by half the width, and only Middle shifts it down by half the height; the
                    // alignment values are then passed to DrawText.
                    double userPointX = rc.Left;
                    double userPointY = rc.Top;

                    if (HorizontalAlignment == PdfHorizontalAlignment.Center)
                    {
                        userPointX += rc.Width / 2;
                    }
                    if (VerticalAlignment == PdfVerticalAlignment.Middle)
                    {
                        userPointY += rc.Height / 2;
                    }

                    context.DrawText
                        (
                            new PdfScreenPoint(userPointX, userPointY),
                            Value.ToString(),
                            Color,
                            FontSize,
                            HorizontalAlignment,
                            VerticalAlignment,
                            IsBold
                        );
                }
            }
        }
    }
}
