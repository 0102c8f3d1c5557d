namespace CYMENIA.PDF
{
	/// <summary>
	/// Describes the vertical alignment for text or rectangles.
	/// </summary>
	public enum PdfVerticalAlignment
	{
		/// <summary>
		/// Top is -1 and Bottom is 1, mirroring the horizontal alignment values.
		/// </summary>
		Top = -1,
		Middle = 0,
		Bottom = 1
	}
}
