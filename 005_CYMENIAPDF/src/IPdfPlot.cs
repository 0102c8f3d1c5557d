/*
 * Plot contract: refresh, optionally with data, then render at a size.
 */
namespace CYMENIA.PDF
{
	public interface IPdfPlot
	{
		void Update(bool updateData);
		void Render(PdfRenderContext context, double width, double height);
	}
}
