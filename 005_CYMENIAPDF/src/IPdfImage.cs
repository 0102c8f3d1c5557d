/*
 * Name and size of an image that documents create and draw.
 */
namespace CYMENIA.PDF
{
	public interface IPdfImage
	{
		string Name { get; }
		double Width { get; }
		double Height { get; }
	}
}
