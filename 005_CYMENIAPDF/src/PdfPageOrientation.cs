namespace CYMENIA.PDF
{
	/// <summary>
	/// Describes page orientations.
	/// </summary>
	public enum PdfPageOrientation
	{
		/// <summary>
		/// Portrait is the default for AddPage.
		/// </summary>
		Portrait,
		Landscape
	}
}
