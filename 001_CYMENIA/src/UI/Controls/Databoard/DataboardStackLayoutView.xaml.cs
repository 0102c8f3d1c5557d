/*
 * Lists the two drawing styles a plot series can use: filled area or line.
 */
namespace CYMENIA.UI.Controls.Databoard
{
    public enum PlotSeriesStyle
    {
        Area,
        Line
    }
}
