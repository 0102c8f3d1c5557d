/*
 * Wraps OxyPlot's Android plot renderer so that plot models are detached from any earlier view
 * before the base renderer attaches them again.
 */
using Android.Content;
using Plugin.CurrentActivity;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using OxyPlot.Xamarin.Forms.Platform.Android;
using CYMENIA.UI.Controls;
using Xamarin.Forms.Platform.Android;
using OxyPlot.Series;

namespace CYMENIA.Android.UI.Renderers
{
    // Work around due to bug in OxyPlot
    // https://github.com/oxyplot/oxyplot/issues/1016
    public class PlotViewRenderer : global::OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer
    {
        public PlotViewRenderer(Context context) : base(context)
        {
             
        }

        protected override void OnElementChanged(ElementChangedEventArgs<global::OxyPlot.Xamarin.Forms.PlotView> e)
        {
            if (e.OldElement != null)
            {
                // Passing null detaches the model from whatever plot view it was bound to.
                e.OldElement?.Model?.AttachPlotView(null);
            }

            if (e.NewElement != null)
            {
                e.NewElement?.Model?.AttachPlotView(null);
            }

            // Keeps the native control's model in step with the element's model.
            if (Element != null && Control != null && Control.Model != Element.Model)
            {
                Control.Model = Element.Model;
            }

            // The base call comes last, so it sees models that are already detached.
            base.OnElementChanged(e);
        }
    }
}
