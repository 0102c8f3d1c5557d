// Stand-in for MR.Gestures.StackLayout: a Xamarin.Forms stack layout with swipe and pan gesture events.
using System;

namespace MR.Gestures
{
    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public event EventHandler<SwipeEventArgs> Swiped;

        public event EventHandler<PanEventArgs> Panned;

        /// <summary>What the renderer calls when it recognizes a swipe on this layout.</summary>
        public void RaiseSwiped(SwipeEventArgs e) => Swiped?.Invoke(this, e);
    }
}
