// Stand-in for OxyPlot.Xamarin.Forms.PlotView: a view holding an OxyPlot PlotModel; invalidating the model updates its axes and series.
using OxyPlot;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View, IPlotView
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView), null,
                propertyChanged: (b, o, n) => ((PlotView)b).OnModelChanged((PlotModel)o, (PlotModel)n));

        public PlotView()
        {
            HorizontalOptions = VerticalOptions = LayoutOptions.FillAndExpand;
        }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            if (oldModel != null && ReferenceEquals(oldModel.PlotView, this))
                ((IPlotModel)oldModel).AttachPlotView(null);

            if (newModel != null)
            {
                // A model shows in one view at a time; it moves to this one.
                if (newModel.PlotView != null && !ReferenceEquals(newModel.PlotView, this))
                    ((IPlotModel)newModel).AttachPlotView(null);
                if (newModel.PlotView == null)
                    ((IPlotModel)newModel).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, System.Math.Max(0, Width), System.Math.Max(0, Height));

        public void InvalidatePlot(bool updateData = true)
        {
            var model = Model;
            if (model == null)
                return;
            lock (model.SyncRoot)
                ((IPlotModel)model).Update(updateData);
        }

        // Nothing is drawn here, so there is no cursor, zoom box, tracker or clipboard to show.
        public void SetCursorType(CursorType cursorType) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void SetClipboardText(string text) { }
    }

    public static class PlotModelExtensions
    {
        // Lets callers attach or detach a view the way the renderers do (OxyPlot implements it explicitly).
        public static void AttachPlotView(this PlotModel model, IPlotView plotView) => ((IPlotModel)model).AttachPlotView(plotView);
    }
}
