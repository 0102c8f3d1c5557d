// Stand-in for MR.Gestures.StackLayout: a Xamarin.Forms stack layout with swipe and pan gesture events.
using System;

namespace MR.Gestures
{
    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public event EventHandler<SwipeEventArgs> Swiped;

        public event EventHandler<PanEventArgs> Panned;
    }
}
