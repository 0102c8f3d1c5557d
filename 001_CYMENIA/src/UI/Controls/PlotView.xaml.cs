/*
 * Redraws the bound OxyPlot model whenever the view is resized or its binding context changes;
 * with no model, nothing happens.
 */
using System;
using Xamarin.Forms;
using OxyPlot;
using CYMENIA.Util;

namespace CYMENIA.UI.Controls;

public partial class PlotView : global::OxyPlot.Xamarin.Forms.PlotView
{
	public PlotView()
	{
		InitializeComponent();

        SizeChanged += (object sender, EventArgs e) =>
        {
            base.Model?.SafePlotModelInvalidate(false);
        };
	}

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Runs after the base update so the newly bound model is the one invalidated.
        base.Model?.SafePlotModelInvalidate(false);
    }
}
