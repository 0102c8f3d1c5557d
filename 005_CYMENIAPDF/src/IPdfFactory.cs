using System.IO;

namespace CYMENIA.PDF
{
	/// <summary>
	/// Factory class for instantiation of PDF documents.
	/// </summary>
	public interface IPdfFactory
	{
		/// <summary>
		/// A document created here exposes this factory through its Factory property.
		/// </summary>
		IPdfDocument CreateDocument(string name);
		IPdfImage CreateImageFromResource(string resourceName);
		IPdfImage CreateImageFromStream(string name, Stream stream);
	}
}
