/*
 * The formats a report item can be written in, with implicit values starting at CSV = 0.
 */
namespace CYMENIA.Common.Reporting.Model {
    public enum ReportItemFormat {
        CSV,
        PDF,
        TXT,
        XLSX,
        ZIP,
        PNG,
        FIT
    }
}
