/*
 * Writes a table to a stream in the report item format the encoder declares.
 */
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Tables;
using System.IO;

namespace CYMENIA.Common.Reporting.TableEncoding {
    public interface ITableEncoder {
        ReportItemFormat Format { get; }
        void Encode(Table table, Stream stream);
    }
}
