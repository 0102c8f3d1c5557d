/*
 * Plot annotation for a vertical line at X, carrying a tag, label, line colour and text position
 * value.
 */
namespace CYMENIA.Common.Plot
{
    public class PlotVerticalLineAnnotation : IPlotAnnotation
    {
        public string Tag { get; set; }
        public double X { get; set; }
        public string Label { get; set; }
        public RGBAColor LineColor { get; set; }
        public double TextLinePosition { get; set; }
    }
}
