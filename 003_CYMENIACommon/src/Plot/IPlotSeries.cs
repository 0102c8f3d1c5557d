/*
 * A plot series with a settable title and an untyped Tag for caller data.
 */
namespace CYMENIA.Common.Plot {
    public interface IPlotSeries {
        string Title { get; set; }
        object Tag { get; set; }
    }
}
