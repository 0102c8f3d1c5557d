/*
 * Draws a Table as a titled grid inside the rectangle a page supplies: a section title, a header
 * row of column names, and as many data rows as fit, with every cell outlined. It draws only on
 * render pass 1. Column widths are fractions of the rectangle width, either given by the caller or
 * equal shares.
 */
using System;
using CYMENIA.Common.Tables;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages {
	public class PdfTableItem : PdfItem {
		private Table _table;

		private double[] _columnWidths;

		private int _rowHeight;

		private int _maximumRows = 20;

		public PdfTableItem(Table table, int maximumRows = -1, double[] columnWidths = null, int rowHeight = 22) {
			_table = table;
			// A positive maximumRows is capped at the table's row count, so 30 with 12 rows gives
			// 12; zero or a negative value allows every row.
			_maximumRows = maximumRows > 0 ? Math.Min(maximumRows, table.Rows.Count) : table.Rows.Count;
			_columnWidths = columnWidths;
			_rowHeight = rowHeight;
		}

		public override void Render(PdfPageBase page, IPdfDocument document, PdfRect rect, int renderPass) {
			if (renderPass != 1) {
				return;
			}

			var titleHeight = 25d;

			var gridBoxColor = PdfColors.Gray;
			var columnColor = page.DefaultTitleColor;
			var table2OddRow = PdfColors.Black;
			var columnFontSize = 10d;
			var cellFontSize = 10d;
			// The header row height follows the column font, 17.5, while data rows use _rowHeight.
			var rowHeight = columnFontSize * 1.75;

			page.DrawSectionTitle(rect.Left, rect.Top, _table.Name);

			rect = new PdfRect(rect.Left, rect.Top + titleHeight, rect.Width, rect.Height - titleHeight - rowHeight);

			// After the title and header are removed, 257.5 units with a _rowHeight of 22 fit
			// floor(11.7) = 11 rows, further capped by _maximumRows. The box is then shrunk to 11
			// * 22 + 17.5.
			var visibleRows = Math.Min(_maximumRows, (int)Math.Floor(rect.Height / _rowHeight));
			rect = new PdfRect(rect.Left, rect.Top, rect.Width, (visibleRows * _rowHeight) + rowHeight);

			var columnCount = _table.Columns.Count;
			var rowCount = _table.Rows.Count;
			var totalWidth = rect.Width;
			var individiualRowHeight = _rowHeight;
			var textMargins = 2;

			page.DrawRectangle(rect, PdfColors.WhiteHalfSmoke, PdfColors.Black);

			// startX holds the top of the current row and startY the left edge of the current
			// cell.
			var startX = rect.Top;
			var startY = rect.Left;

			// Column titles
			for (var colIndex = 0; colIndex < columnCount; colIndex++) {
				var columnText = _table.Columns[colIndex].ColumnName != null ? (string)_table.Columns[colIndex].ColumnName : string.Empty;
				var columnWidth = GetColumnWidth(colIndex);
				var cellRect = new PdfRect(startY, startX, totalWidth * columnWidth, rowHeight);

				page.DrawText(new PdfScreenPoint(cellRect.Left + textMargins, cellRect.Top + cellRect.Height / 2), columnText, columnColor, columnFontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle,
					maxSize: new PdfSize(cellRect.Width, cellRect.Height));

				page.DrawRectangle(cellRect, PdfColors.Transparent, gridBoxColor, 0.5);
				startY += cellRect.Width;
			}

			// Data rows begin below the header row.
			startX += rowHeight;

			for (int rowIndex = 0; rowIndex < rowCount; rowIndex++) {
				// Rows past visibleRows are left out; none are drawn when it is zero or less.
				if (rowIndex >= visibleRows) {
					break;
				}

				startY = rect.Left;

				for (int colIndex = 0; colIndex < columnCount; colIndex++) {
					var cellText = _table.Rows[rowIndex][colIndex]?.ToString() ?? string.Empty;
					var columnWidth = GetColumnWidth(colIndex);
					var cellRect = new PdfRect(startY, startX, totalWidth * columnWidth, individiualRowHeight);
					page.DrawMultilineText(cellText, cellFontSize, cellRect, textMargins, textMargins, false, table2OddRow);
					page.DrawRectangle(cellRect, PdfColors.Transparent, gridBoxColor, 0.5);

					startY += cellRect.Width;
				}

				startX += individiualRowHeight;
			}
		}

		/// <summary>
		/// Returns a fraction of the table width; a missing or short array gives an equal share,
		/// for example 0.25 for each of four columns.
		/// </summary>
		private double GetColumnWidth(int col) {
			if (_columnWidths == null || _columnWidths.Length <= col) {
				return 1d / _table.Columns.Count;
			}

			return _columnWidths[col];
		}
	}
}
