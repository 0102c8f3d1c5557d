/*
 * Internal builder that stores a table encoder and a table through chained setters, each returning
 * the same builder.
 */
using System.Text;

using CYMENIA.Common.Tables;

namespace CYMENIA.Common.Reporting.TableEncoding
{
    class TableEncoderBuilder
    {
        private ITableEncoder _encoder;
        private Table _table;

        public TableEncoderBuilder Encoder(ITableEncoder value)
        {
            _encoder = value;
            return this;
        }

        public TableEncoderBuilder Table(Table value)
        {
            _table = value;
            return this;
        }

        public void Create()
        {
        }
    }
}
