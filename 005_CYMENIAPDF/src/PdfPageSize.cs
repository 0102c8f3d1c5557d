namespace CYMENIA.PDF
{
	/// <summary>
	/// Describes predefined page sizes.
	/// </summary>
	public enum PdfPageSize
	{
		/// <summary>
		/// The explicit numbers fix the stored values.
		/// </summary>
		A4 = 0,
		A3 = 1,
		Letter = 2
	}
}
