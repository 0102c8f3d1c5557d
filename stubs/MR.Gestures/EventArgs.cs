// Stand-in for MR.Gestures event arguments: down/up, swipe and pan gestures.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    public enum Direction
    {
        NotClear = 0,
        Left = 1,
        Right = 2,
        Up = 4,
        Down = 8
    }

    public class BaseGestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class DownUpEventArgs : BaseGestureEventArgs
    {
    }

    public class SwipeEventArgs : BaseGestureEventArgs
    {
        public SwipeEventArgs(Direction direction)
        {
            Direction = direction;
        }

        public Direction Direction { get; }
    }

    public class PanEventArgs : BaseGestureEventArgs
    {
        public PanEventArgs(Point totalDistance, Point deltaDistance)
        {
            TotalDistance = totalDistance;
            DeltaDistance = deltaDistance;
        }

        public Point TotalDistance { get; }

        /// <summary>The distance moved since the previous pan event of the same gesture.</summary>
        public Point DeltaDistance { get; }
    }
}
