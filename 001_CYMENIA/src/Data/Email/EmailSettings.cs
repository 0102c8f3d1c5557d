/*
 * Bundles the session, email helper, report style, table format and an averaging interval, default
 * 5, used for sending a session report.
 */
using CYMENIA.Common.Reporting;

namespace CYMENIA.Data.Email
{
    public class EmailSettings
    {
        internal Session Session;
        internal ISessionEmailHelper EmailSender;
        internal EmailReportStyle ReportStyle;
        internal TableFormat TableFormat;
        internal int AverageInterval = 5;
    }
}
