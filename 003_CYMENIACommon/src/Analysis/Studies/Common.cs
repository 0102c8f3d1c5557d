/*
 * Small immutable value pairs used by studies: a two-dimensional point and a generic minimum and
 * maximum range.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies
{
    public struct PointValue
    {
        /// <summary>
        /// Shared origin point with both coordinates zero.
        /// </summary>
        public readonly static PointValue ZERO = new PointValue(0.0, 0.0);

        public PointValue(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// Min and Max are stored as given, and nothing checks that Min is not greater than Max.
    /// </summary>
    public struct RangeValue<T>
    {
        public RangeValue(T min, T max)
        {
            Min = min;
            Max = max;
        }
        public T Min { get; }
        public T Max { get; }
    }
}
