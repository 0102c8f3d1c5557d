/*
 * Queues a PlotModel redraw on the UI thread so any thread can request one. A null model is
 * skipped, and exceptions thrown while invalidating are discarded.
 */
using System;
using OxyPlot;
using Xamarin.Forms;

namespace CYMENIA.UI.Util
{
    public static class Extensions
    {
        public static void SafePlotModelInvalidate(this PlotModel model, bool updateData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    model?.InvalidatePlot(updateData);
                }
                catch (ObjectDisposedException) { }
                catch (Exception) { }
            });
        }
    }
}
