/*
 * Keeps a rolling buffer of heart-rate samples and returns a variability value computed over it.
 * Each Process call prepends the new samples and trims entries more than 120 seconds older than
 * the head. It calls HeartRateVariabilityCalculator only when the buffer spans more than 5
 * seconds, and otherwise returns 0. Reset empties the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.HeartRate;
using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.DeviceServices.HeartRate
{
    class HeartRateVariabilityProcessor
    {
        private readonly TimeSpan _minTimeWindow;
        private readonly TimeSpan _maxTimeWindow;
        private readonly LinkedList<MeasurementDataPoint> _buffer;

        public HeartRateVariabilityProcessor()
        {
            _maxTimeWindow = TimeSpan.FromSeconds(120);
            _minTimeWindow = TimeSpan.FromSeconds(5);
            _buffer = new LinkedList<MeasurementDataPoint>();
        }

        public float Process(IEnumerable<MeasurementDataPoint> samples)
        {
            foreach (var sample in samples)
            {
                // Samples with a zero or negative time are never buffered.
                if(sample.Time > TimeSpan.Zero)
                {
                    _buffer.AddFirst(sample);
                }
            }

            if(_buffer.Count > 0)
            {
                // The head is the last sample prepended, and its time is the reference for both
                // window checks.
                var latestTime = _buffer.First().Time;

                // Example: a head at 130 s and a tail at 5 s give 125 s, which is over 120 s, so
                // the tail is removed. A tail at 10 s gives exactly 120 s and stays.
                while (_buffer.Count > 0 && latestTime - _buffer.Last.Value.Time > _maxTimeWindow)
                {
                    _buffer.RemoveLast();
                }

                if(_buffer.Count > 1)
                {
                    // At least two samples and a span strictly over 5 s are needed, so a span of
                    // exactly 5 s still returns 0.
                    if(latestTime - _buffer.Last.Value.Time > _minTimeWindow)
                    {
                        return (float)HeartRateVariabilityCalculator.Calculate(_buffer);
                    }
                }
            }

            return 0f;
        }

        public void Reset()
        {
            _buffer.Clear();
        }
    }
}
