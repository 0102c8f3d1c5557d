/*
 * Encodes a table as UTF-8 delimited text: a header line of column names, then one line per row,
 * with values rounded, escaped and joined by a delimiter that defaults to a comma.
 */
using System;
using System.Text;
using System.IO;

using CYMENIA.Common.Tables;
using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.TableEncoding
{
    public class CommaSeparatedTableEncoder : ITableEncoder
    {
        private String _delimiter = ",";
        
        public CommaSeparatedTableEncoder Delimiter(String value)
        {
            _delimiter = value;
            return this;
        }

        #region ITableEncoder

        public ReportItemFormat Format
        {
            get { return ReportItemFormat.CSV; }
        }

        public void Encode(Table table, Stream stream)
        {
            String text = ToCSV(table, _delimiter);
            // An empty result, as from a table with no columns, becomes "No Data", so the stream
            // always receives some bytes; GetBytes adds no byte order mark.
            if (string.IsNullOrEmpty(text)) { text = "No Data"; }

            Byte[] bytes = Encoding.UTF8.GetBytes(text);
            Int32 size = bytes.Length;
            stream.Write(bytes, 0, size);
        }

        private string ToCSV(Table table, string delimator=",")
        {
            string newLine = Environment.NewLine;
            StringBuilder sb = new StringBuilder();

            for(int i=0; i<table.Columns.Count; ++i)
            {
                string columnNameRaw = (string)table.Columns[i].ColumnName;
                // Header names get an upper-case first letter, e.g. "heartRate" becomes
                // "HeartRate"; a null or empty name becomes an empty header, which EscapeValue
                // writes as a pair of quotes.
                string columnName = UppercaseFirstLetter(columnNameRaw);
                sb.Append(EscapeValue(columnName));
                sb.Append(i == table.Columns.Count-1 ? newLine : delimator);
            }

            foreach (var row in table.Rows)
            {
                for (int i = 0; i < table.Columns.Count; ++i)
                {
                    var value = row[i];

                    // Floats and doubles are rounded to 4 decimals and formatted with the current
                    // culture, e.g. 1.23456 gives 1.2346; where the decimal separator is a comma,
                    // EscapeValue quotes the result.
                    if (value is float)
                    {
                        var v = (float)value;
                        sb.Append(EscapeValue(Math.Round(v, 4).ToString()));
                    } else if (value is double)
                    {
                        var v = (double)value;
                        sb.Append(EscapeValue(Math.Round(v, 4).ToString()));
                    } else if (value is int)
                    {
                        var v = (int)value;
                        sb.Append(EscapeValue(value.ToString()));
                    }
                    else if (value != null && string.IsNullOrEmpty(value.ToString()) == false)
                    {
                        sb.Append(EscapeValue(value.ToString()));
                    }

                    // A null or empty-text value appends nothing and leaves an empty field, but
                    // the delimiter or line break still follows, so every row keeps one field per
                    // column.
                    sb.Append(i == table.Columns.Count-1 ? newLine : delimator);
                }
            }

            // Trim drops the line break after the last row, along with any whitespace at either
            // end of the whole text.
            return sb.ToString().Trim();
        }

        private string UppercaseFirstLetter(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            var chars = str.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);

            return new string(chars);
        }

        public static string EscapeValue(object value)
        {
            // Null or whitespace-only strings become a pair of quotes. Other values are trimmed
            // and, when they hold a comma, quote, CR or LF, are wrapped in quotes with each inner
            // quote doubled, e.g. a,b becomes "a,b" and 2"x becomes "2""x".
            if (value == null || (value is string && string.IsNullOrWhiteSpace((string)value)))
            {
                return "\"\"";
            }

            var valueString = value.ToString();
            valueString = valueString.Trim();

            if (valueString.Contains(",") || valueString.Contains("\"") || valueString.Contains("\r") || valueString.Contains("\n"))
            {
                var sb = new StringBuilder();
                sb.Append("\"");

                for (int i = 0; i < valueString.Length; ++i)
                {
                    var c = valueString[i];
                    sb.Append(c);
                    if (c == '\"')
                    {
                        sb.Append("\"");
                    }
                }

                sb.Append("\""); 

                return sb.ToString();
            }

            return valueString;
        }
        #endregion
    }
}
