namespace CYMENIA.PDF
{
	/// <summary>
	/// Describes the horizontal alignment for text or rectangles.
	/// </summary>
	public enum PdfHorizontalAlignment
	{
		/// <summary>
		/// Left is -1 and Right is 1, so the sign gives the side.
		/// </summary>
		Left = -1,
		Center = 0,
		Right = 1
	}
}
