/*
 * Draws progress by splitting two star-sized grid columns, Col1 and Col2, in proportion to a value
 * on a 0–100 scale. The constructor and every set of Progress redraw the columns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls
{
    public partial class ProgressBar : Frame
    {
        private double _progress;

        public ProgressBar()
        {
            InitializeComponent();
            UpdateUiForProgress();
        }

        public double Progress
        {
            get { return _progress; }

            set
            {
                _progress = value;
                UpdateUiForProgress();
            }
        }

        private void UpdateUiForProgress()
        {
            // Skips the update while either column is absent.
            if (Col1 == null || Col2 == null)
            {
                return;
            }
            
            // Clamps to 0–100 so neither width goes negative: 40 gives 40* and 60*, 130 gives 100*
            // and 0*, and -5 gives 0* and 100*.
            var sanitizedProgress = Math.Min(Math.Max(_progress, 0), 100);
            Col1.Width = new GridLength(Math.Max(sanitizedProgress, 0), GridUnitType.Star);
            Col2.Width = new GridLength(Math.Max(100 - sanitizedProgress, 0), GridUnitType.Star);
        }
    }
}
