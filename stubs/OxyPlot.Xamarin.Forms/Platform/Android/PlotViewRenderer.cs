// Stand-in for OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer: the host's start-up call.
namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public partial class PlotViewRenderer
    {
        public static void Init()
        {
        }
    }
}
