/*
 * Internal settings class with no members and an empty constructor.
 */
namespace CYMENIA.PDF
{
	class PdfSettings
	{
		public PdfSettings()
		{
		}
	}
}
