namespace CYMENIA.OxyPlot.PDF
{
  using CYMENIA.PDF;

  using global::OxyPlot;

  /// <summary>
  /// A decoded image ready for DefaultPdfDocument.DrawImage; the size is the image's pixel size.
  /// </summary>
  public class DefaultPdfImage : IPdfImage
  {
    public DefaultPdfImage(string name, PortableDocumentImage image)
    {
      Name = name;
      Image = image;
    }

    public string Name { get; }

    public PortableDocumentImage Image { get; }

    public double Width => Image?.Width ?? 0;

    public double Height => Image?.Height ?? 0;
  }
}
