/*
 * Lays out a grid table inside a rectangle. A header row of column titles runs across the top, and
 * the table's own list items are the cells, each placed by column and row index and spanning Width
 * columns and Height rows. Render shares the height below the header evenly among RowCount rows
 * and the full width evenly among ColumnCount columns. It draws each title left-aligned in a
 * bordered box, then each cell's text wrapped inside its own border.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.PDF
{
    public class PdfTable : List<PdfTableCell>
    {
        public readonly int RowCount;
        public readonly int ColumnCount;
        public readonly string[] Titles;
        public readonly double HeaderFontSize;
        public readonly double ContentFontSize;
        public PdfColor BorderColor = PdfColors.Gray;
        public PdfColor HeaderColor = PdfColors.Black;
        /// <summary>
        /// Header row height is 1.75 times the header font size, so font 10 gives 17.5.
        /// </summary>
        private readonly double headerHeight;
        /// <summary>
        /// Creates an instance of the table.
        /// </summary>
        /// <param name="rowCount">Number of rows.</param>
        /// <param name="colCount">Number of columns.</param>
        /// <param name="titles">Titles of the columns.</param>
        /// <param name="headerFontSize">Font size of the header (column titles).</param>
        /// <param name="contentFontSize">Font size of the content.</param>
        public PdfTable(int rowCount, int colCount, string[] titles, double headerFontSize = 10, double contentFontSize = 10)
        {
            // Each column needs exactly one title, because Render draws one header box per title
            // while sizing columns by ColumnCount.
            if (titles == null || titles.Length != colCount) throw new Exception("PdfTable titles does not match ColumnCount.");
            RowCount = rowCount;
            ColumnCount = colCount;
            Titles = titles;
            HeaderFontSize = headerFontSize;
            headerHeight = HeaderFontSize * 1.75;
            ContentFontSize = contentFontSize;
        }

        public void Render(PdfRenderContext context, PdfRect bounds)
        {
            // Any HeaderColor set before rendering is replaced by the context's default title
            // colour.
            HeaderColor = context.DefaultTitleColor;
            // Rows share the height left below the header: bounds 200 high with a 17.5 header and
            // 5 rows gives rows 36.5 high.
            var cellHeight = (bounds.Height - headerHeight) / RowCount;
            var cellWidth = bounds.Width / ColumnCount;
            var hmargin = 2;
            for (var i = 0; i < Titles.Length; i++)
            {
                var rect = new PdfRect(bounds.Left + i * cellWidth, bounds.Top, cellWidth, headerHeight);
                context.DrawText(new PdfScreenPoint(rect.Left + hmargin, rect.Top + rect.Height / 2.0), Titles[i], HeaderColor, HeaderFontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle);
                context.DrawRectangle(rect, PdfColors.Transparent, BorderColor, 0.5);
            }
            foreach (var cell in this)
            {
                // Cell position and span are in grid units: column 1 with width 2 and cellWidth 50
                // starts 50 right of bounds.Left and is 100 wide.
                var rect = new PdfRect(bounds.Left + cell.Column * cellWidth, bounds.Top + headerHeight + cell.Row * cellHeight, cell.Width * cellWidth, cell.Height * cellHeight);
                // Text is inset 2 units from the cell's left and top edges.
                context.DrawMultilineText(cell.Contents, ContentFontSize, rect, hmargin, hmargin, stroke: PdfColors.Black, stretch: PdfRenderContext.LineStretch.Start);
                context.DrawRectangle(rect, PdfColors.Transparent, BorderColor, 0.5);
            }
        }
    }
    /// <summary>
    /// One table cell in grid units, where Width and Height count the columns and rows it spans.
    /// </summary>
    public class PdfTableCell
    {
        public int Column;
        public int Row;
        public int Width;
        public int Height;
        public string Contents;
        public PdfHorizontalAlignment HAlign;
        public PdfVerticalAlignment VAlign;

        public PdfTableCell(int column, int row, int width, int height, string contents, PdfHorizontalAlignment hAlign = PdfHorizontalAlignment.Center, PdfVerticalAlignment vAlign = PdfVerticalAlignment.Middle)
        {
            Column = column;
            Row = row;
            Width = width;
            Height = height;
            Contents = contents;
            HAlign = hAlign;
            VAlign = vAlign;
        }
    }
}
