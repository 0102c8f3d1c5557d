namespace CYMENIA.OxyPlot.PDF
{
  using System.IO;

  using global::OxyPlot;

  /// <summary>
  /// OxyPlot's PDF writer with the one behaviour DefaultPdfDocument needs that PortableDocument
  /// lacks: saving leaves the caller's stream open (PortableDocument.Save closes it).
  /// </summary>
  public class ExtendedPortableDocument : PortableDocument
  {
    /// <summary>
    /// Writes the whole document to the stream at its current position and does not close it,
    /// so a MemoryStream can still be read afterwards.
    /// </summary>
    public new void Save(Stream stream)
    {
      // PortableDocument.Save disposes the stream it writes to; a MemoryStream still hands out
      // its bytes after that.
      var buffer = new MemoryStream();
      base.Save(buffer);
      var bytes = buffer.ToArray();
      stream.Write(bytes, 0, bytes.Length);
      stream.Flush();
    }
  }
}
