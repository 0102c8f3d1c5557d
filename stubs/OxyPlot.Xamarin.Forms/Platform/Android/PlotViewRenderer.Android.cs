// Stand-in for OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer over the Android host stand-ins: a native plot view that holds the element's model.
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : global::Android.Views.View
    {
        public PlotView(Context context) : base(context)
        {
        }

        public PlotModel Model { get; set; }
    }
}

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public partial class PlotViewRenderer : ViewRenderer<global::OxyPlot.Xamarin.Forms.PlotView, global::OxyPlot.Xamarin.Android.PlotView>
    {
        public PlotViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<global::OxyPlot.Xamarin.Forms.PlotView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new global::OxyPlot.Xamarin.Android.PlotView(Context));
            // The model is copied only when the element changes; unlike OxyPlot's renderer, a
            // later change to the element's Model does not reach the native view.
            Control.Model = e.NewElement.Model;
        }
    }
}
