/*
 * One named report output, marked private or not, that writes itself to a stream in its format.
 */
using System.IO;

namespace CYMENIA.Common.Reporting.Model {
    public interface IReportItem {
        string Name { get; }
        bool IsPrivate { get; }
        ReportItemFormat Format { get; }
        void Serialize(Stream stream);
    }
}
