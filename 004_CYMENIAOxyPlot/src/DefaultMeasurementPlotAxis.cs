/*
 * Exposes an OxyPlot axis's range and positions, read from the wrapped axis on every access, so
 * later axis changes show through.
 */
namespace CYMENIA.OxyPlot
{
  using CYMENIA.Common.Plot;

  using global::OxyPlot.Axes;

  public class DefaultMeasurementPlotAxis : IMeasurementPlotAxis
  {
    private Axis _ax;

    public DefaultMeasurementPlotAxis(Axis ax)
    {
      _ax = ax;
    }

    public double Minimum => _ax.Minimum;

    public double Maximum => _ax.Maximum;

    public double StartPosition => _ax.StartPosition;

    public double EndPosition => _ax.EndPosition;
  }
}
