using CYMENIA.Core.Message;

namespace CYMENIA.UI.Orientation
{
    /// <summary>
    /// Knows whether the app's main page is laid out in portrait or landscape (from its size) and
    /// sends a LayoutOrientationEvent whenever that changes.
    /// </summary>
    public class LayoutOrientationManager
    {
        public LayoutOrientation CurrentLayoutOrientation { get; private set; } = LayoutOrientation.Portrait;

        /// <summary>
        /// Wider than high is landscape, anything else portrait; a page without a size yet (zero
        /// or negative) changes nothing.
        /// </summary>
        public void UpdateOrientationFromPageSize(double width, double height)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var orientation = width > height ? LayoutOrientation.Landscape : LayoutOrientation.Portrait;
            if (orientation == CurrentLayoutOrientation)
            {
                return;
            }

            CurrentLayoutOrientation = orientation;
            MessageHelper.Send(new LayoutOrientationEvent());
        }
    }
}
