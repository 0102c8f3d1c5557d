/*
 * Style enums for PDF scale drawing: which section of the scale is drawn, and a box or
 * rounded-corner shape for the scale and for its indicator.
 */
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages {
    public enum PdfScaleSectionStyles {
        LeftMost,
        Centre,
        RightMost
    }

    public enum PdfScaleStyles {
        Box,
        RoundedCorners
    }

    public enum PdfScaleIndicatorStyles {
        Box,
        RoundedCorners
    }
}
