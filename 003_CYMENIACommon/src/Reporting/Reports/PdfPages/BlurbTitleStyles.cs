/*
 * Title styles for blurbs: Header1 is 0, Header2 is 1.
 */
namespace CYMENIA.Common.Reporting.Reports.PdfPages {
    public enum BlurbTitleStyles {
        Header1,
        Header2
    }
}
