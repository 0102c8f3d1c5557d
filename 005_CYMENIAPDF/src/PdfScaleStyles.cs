namespace CYMENIA.PDF
{
	/// <summary>
	/// Describes how a scale should be drawn.
	/// </summary>
	public enum PdfScaleStyles
	{
		///<summary>Scale should be rendered square bar.</summary>
		Box,
		///<summary>Scale should be rendered as a bar with rounded corners.</summary>
		RoundedCorners
	}
}
