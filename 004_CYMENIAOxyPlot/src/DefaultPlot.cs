/*
 * Wraps an OxyPlot PlotModel with an identifier, forwarding title, series, updates and PDF
 * rendering to it. It has no plot items or axis lookup.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.OxyPlot
{
  using CYMENIA.Common.Plot;
  using CYMENIA.OxyPlot.PDF;
  using CYMENIA.PDF;

  using global::OxyPlot;
  using PdfRenderContext = CYMENIA.PDF.PdfRenderContext;
  using global::OxyPlot.Series;

  public class DefaultPlot : IPdfPlot, IPlot, IOxyPlot
  {
    public DefaultPlot(MeasurementPlotIdentifier identifier, PlotModel model)
    {
      Identifier = identifier;
      Plot = model;
    }

    public MeasurementPlotIdentifier Identifier { get; }

    public string Title
    {
      get { return Plot.Title; }
      set { Plot.Title = value; }
    }

    public PlotModel Plot { get; }

    public IEnumerable<IPlotSeries> Series
    {
      // A new list of wrappers is built on every read. The wrappers share the model's series
      // objects, so setting Title or Tag on them changes the model.
      get
      {
        return
          Plot.Series.Select(x => new DefaultPlotSeries(x)).ToList();
      }
    }

    public void Update(bool updateData)
    {
      ((IPlotModel)Plot)?.Update(updateData);
    }

    /// <summary>
    /// Draws into a rectangle at (0, 0) of the given size. A null Plot draws nothing.
    /// </summary>
    public void Render(PdfRenderContext context, double width, double height)
    {
      ((IPlotModel)Plot)?.Render(new OxyPlotPdfRenderContext(context), new OxyRect(0, 0, width, height));
    }
  }
}
