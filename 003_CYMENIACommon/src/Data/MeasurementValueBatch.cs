/*
 * Collects measurement values taken on one channel at one timestamp, to be read back through
 * Items.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.Common.Data
{
    public class MeasurementValueBatch
    {
        /// <summary>
        /// 12 is only the starting capacity, and the list grows past it.
        /// </summary>
        readonly List<MeasurementValue> _data = new List<MeasurementValue>(12);
        
        public MeasurementValueBatch(MeasurementChannel channel, TimeSpan timeStamp)
        {
            this.Channel = channel;
            this.Time = timeStamp;
        }

        public TimeSpan Time { get; set; }

        public MeasurementChannel Channel { get; }

        /// <summary>
        /// Exposes the live list, so values added later show up in an earlier reference.
        /// </summary>
        public IEnumerable<MeasurementValue> Items { get { return _data; } }

        public int Count { get { return _data.Count; } }

        public bool IsEmpty { get { return _data == null || _data.Count <= 0; } }

        public void Add(MeasurementType type, float value)
        {
            // Values added by type take the batch's channel.
            _data.Add(new MeasurementValue(this.Channel, type, value));
        }

        public void Add(MeasurementValue value)
        {
            // Added as given; its channel is not checked against the batch's.
            _data.Add(value);
        }
    }
}
