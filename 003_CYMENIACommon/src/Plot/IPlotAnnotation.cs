namespace CYMENIA.Common.Plot
{
    /// <summary>
    /// An annotation that a plot factory draws on a measurement plot (see PlotVerticalLineAnnotation).
    /// </summary>
    public interface IPlotAnnotation
    {
    }
}
