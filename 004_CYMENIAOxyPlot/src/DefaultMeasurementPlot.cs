/*
 * Wraps an OxyPlot PlotModel together with a plot identifier and a list of measurement plot items,
 * and exposes them through the shared plot interfaces. Title reads and writes the model's own
 * title, and Series builds new wrappers over the model's series on each read. GetTimeXAxis finds
 * the axis tagged with OxyPlotHelper.XaxisKey. Render and Update pass straight to the model
 * through its IPlotModel interface.
 */
namespace CYMENIA.OxyPlot
{
  using System.Collections.Generic;
  using System.Linq;

  using CYMENIA.Common.Plot;
  using CYMENIA.OxyPlot.PDF;
  using CYMENIA.PDF;

  using global::OxyPlot;
  using PdfRenderContext = CYMENIA.PDF.PdfRenderContext;
  using global::OxyPlot.Axes;
  using global::OxyPlot.Series;

  public class DefaultMeasurementPlot : IMeasurementPlot, IPdfPlot, IPlot, IOxyPlot
  {
    public DefaultMeasurementPlot(
      MeasurementPlotIdentifier identifier, PlotModel model, IEnumerable<MeasurementPlotItem> plotItems)
    {
      Identifier = identifier;
      Plot = model;
      // ToList takes a snapshot, so later changes to the caller's sequence do not show here, and a
      // null argument becomes an empty list rather than a null property.
      PlotItems = plotItems != null ? plotItems.ToList() : new List<MeasurementPlotItem>();
    }

    public string Title
    {
      get { return Plot.Title; }
      set { Plot.Title = value; }
    }

    public IEnumerable<MeasurementPlotItem> PlotItems { get; }

    public PlotModel Plot { get; }

    public MeasurementPlotIdentifier Identifier { get; }

    public IEnumerable<IPlotSeries> Series
    {
      get { return Plot.Series.Select(x => new DefaultPlotSeries(x)).ToList(); }
    }

    public IMeasurementPlotAxis GetTimeXAxis()
    {
      // The first axis whose key matches wins, and null means the model has no time axis.
      foreach (var ax in Plot.Axes)
      {
        // An axis with a null key is skipped, because the static string comparison accepts null.
        if (string.Equals(ax.Key, OxyPlotHelper.XaxisKey))
        {
          return new DefaultMeasurementPlotAxis(ax);
        }
      }

      return null;
    }

    /// <summary>
    /// The target rectangle starts at (0, 0), so the plot fills a width by height area from the
    /// context's current origin. If Plot is null the cast gives null and nothing is drawn.
    /// </summary>
    public void Render(PdfRenderContext context, double width, double height)
    {
      ((IPlotModel)Plot)?.Render(new OxyPlotPdfRenderContext(context), new OxyRect(0, 0, width, height));
    }

    public void Update(bool updateData)
    {
      ((IPlotModel)Plot)?.Update(updateData);
    }
  }
}
