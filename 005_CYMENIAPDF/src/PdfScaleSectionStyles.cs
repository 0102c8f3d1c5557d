namespace CYMENIA.PDF
{
	/// <summary>
	/// Describes how a scale section should be drawn with respect to its position on the scale.
	/// </summary>
	public enum PdfScaleSectionStyles
	{
		/// <summary>Leftmost section follows scale style.</summary>
		LeftMost,
		/// <summary>Centre section has square corners.</summary>
		Centre,
		/// <summary>Rightmost section follows scale style.</summary>
		RightMost
	}
}
