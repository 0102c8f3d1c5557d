/*
 * Writes a table as an Excel workbook with one sheet named after the table: the first row holds
 * the column names and each table row follows on its own sheet row, with numbers stored as numeric
 * cells and everything else as trimmed text.
 */
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.IO;
using System.Text;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.TableEncoding;
using CYMENIA.Common.Tables;
using Table = CYMENIA.Common.Tables.Table;

namespace CYMENIA.Common.Reporting.ReportItems.Tables.Encoding
{
    public class XLSXTableEncoder : ITableEncoder
    {
        #region ITableEncoder
        public ReportItemFormat Format
        {
            get { return ReportItemFormat.XLSX; }
        }

        public void Encode(Table table, Stream stream)
        {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet((string)table.Name);

            // Create header row
            IRow headerRow = sheet.CreateRow(0);
            int headerColumnIndex = 0;
            foreach (TableColumn column in table.Columns)
            {
                headerRow.CreateCell(headerColumnIndex).SetCellValue((string)column.ColumnName);
                ++headerColumnIndex;
            }

            // Write values
            int rowIndex = 1;
            foreach (TableRow row in table.Rows)
            {
                IRow sheetRow = sheet.CreateRow(rowIndex);

                // Cells are read by column position up to the table's column count, so value i
                // lands in spreadsheet column i under header i.
                for (int i = 0; i < table.Columns.Count; ++i)
                {
                    var value = row[i];

                    // Floats are widened to double before rounding to 4 places, e.g. 2.718281f
                    // becomes about 2.71828103 and is stored as 2.7183.
                    if (value is float)
                    {
                        var v = (float)value;
                        double doubleValue = (double)v;
                        sheetRow.CreateCell(i).SetCellValue(Math.Round(doubleValue, 4));
                    }
                    else if (value is double)
                    {
                        var v = (double)value;
                        sheetRow.CreateCell(i).SetCellValue(Math.Round(v, 4));
                    }
                    else if (value is int)
                    {
                        var v = (int)value;
                        // Integers are stored as numeric cells, not as text.
                        sheetRow.CreateCell(i).SetCellValue((double)v);
                    }
                    else if (value != null)
                    {
                        // Any other non-null value is stored as its trimmed text; a null value
                        // creates no cell, leaving that spreadsheet cell blank.
                        sheetRow.CreateCell(i).SetCellValue(value.ToString().Trim());
                    }
                }
                ++rowIndex;
            }
            // leaveOpen: true keeps the caller's stream open after writing.
            workbook.Write(stream, true);
        }
        #endregion
    }
}
