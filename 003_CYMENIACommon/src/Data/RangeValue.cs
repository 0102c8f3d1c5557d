/*
 * Small immutable value types for a timestamped point and for ranges; TimeSpanRange adds inclusive
 * membership and length checks, which the measurement extensions use to filter points by time.
 */
using System;

namespace CYMENIA.Common.Data
{
    public struct DateTimeValue
    {
        public DateTimeValue(DateTimeOffset x, double y)
        {
            X = x;
            Y = y;
        }

        public DateTimeOffset X { get; }

        public double Y { get; }
    }
    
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

    public struct TimeSpanRange
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            Min = min;
            Max = max;
        }

        public TimeSpan Min { get; }

        public TimeSpan Max { get; }

        public bool IsZero
        {
            get
            {
                // True for an empty range and also for a reversed one where Max is before Min; a
                // default instance, with both ends zero, counts as zero.
                return (Max - Min <= TimeSpan.Zero);
            }
        }

        public double TotalSeconds
        { 
            get 
            {
                // Negative when the range is reversed; Min 5 s and Max 10 s give 5.
                return (Max - Min).TotalSeconds;
            }
        }

        public bool Includes(TimeSpan value)
        {
            // Both ends are inclusive: with Min 5 s and Max 10 s, both 5 s and 10 s are included.
            return value >= Min && value <= Max;
        }
    }
}
