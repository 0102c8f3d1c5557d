namespace CYMENIA.PDF
{
    /// <summary>
    /// Describes how a scale indicator should be drawn.
    /// </summary>
    public enum PdfScaleIndicatorStyles
    {
        ///<summary>Indicator should be rendered as a box.</summary>
        Box,
        /// <summary>Indicator should be rendered as a box with rounded corners.</summary>
        RoundedCorners
    }
}
