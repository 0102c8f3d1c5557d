/*
 * Draws progress as two star-sized grid columns whose widths always add up to 100.
 */
using System;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls;

public partial class ProgressBar : Frame
{
    private double _progress;

    public double Progress
	{
		get
		{
			return _progress;
		}
		set
		{
			_progress = value;
			UpdateUiForProgress();
		}
	}

	public ProgressBar()
	{
		InitializeComponent();
        UpdateUiForProgress();
    }

	private void UpdateUiForProgress()
	{
        if (Col1 != null && Col2 != null)
		{
			// Clamps to 0–100, so 130 gives widths 100* and 0*, and 40 gives 40* and 60*.
			double num = Math.Min(Math.Max(_progress, 0.0), 100.0);
			Col1.Width = new GridLength(Math.Max(num, 0.0), GridUnitType.Star);
			Col2.Width = new GridLength(Math.Max(100.0 - num, 0.0), GridUnitType.Star);
		}
	}
}
