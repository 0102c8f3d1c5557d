/*
 * Adapts an OxyPlot series to IPlotSeries. Title and Tag read and write the wrapped series
 * directly.
 */
namespace CYMENIA.OxyPlot
{
  using CYMENIA.Common.Plot;

  using global::OxyPlot.Series;

  public class DefaultPlotSeries : IPlotSeries
  {
    private Series _s;

    public DefaultPlotSeries(Series s)
    {
      _s = s;
    }

    public string Title
    {
      get { return _s.Title; }
      set { _s.Title = value; }
    }

    public object Tag
    {
      get { return _s.Tag; }
      set { _s.Tag = value; }
    }
  }
}
