/*
 * Report item pairing a table with an encoder: the item's name is the table's name, its format is
 * whatever the encoder reports, and Serialize passes the table and the caller's stream to the
 * encoder.
 */
using System.IO;

using CYMENIA.Common.Tables;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.TableEncoding;

namespace CYMENIA.Common.Reporting.Tables
{
    public class TableReportItem : IReportItem
    {
        private readonly Table _table;
        private readonly ITableEncoder _encoder;
        private bool _private;

        public TableReportItem(Table table,
                                   ITableEncoder encoder,
                                   bool isprivate = false)
        {
            _table = table;
            _encoder = encoder;
            _private = isprivate;
        }

        public string Name
        {
            get { return (string)_table.Name; }
        }

        public bool IsPrivate
        {
            get { return _private; }
        }

        public Table Table
        {
            get { return _table; }
        }

        public ReportItemFormat Format
        {
            // The same table yields CSV or XLSX output depending on the encoder it was given.
            get { return _encoder.Format; }
        }

        public void Serialize(Stream stream)
        {
            _encoder.Encode(_table, stream);
        }
    }
}
