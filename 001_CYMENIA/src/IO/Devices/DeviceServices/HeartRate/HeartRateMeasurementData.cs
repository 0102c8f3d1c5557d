/*
 * Parses one heart rate measurement packet into a value struct. The first byte holds flags, and
 * each later field is read only when its flag asks for it. A running offset moves forward as each
 * field is read, so heart rate, energy expended and RR intervals must be read in that order.
 * Multi-byte fields are read with BitConverter, which uses the machine's byte order.
 */
namespace CYMENIA.IO.Devices.DeviceServices.HeartRate
{
    using System;
    using CYMENIA.Util;

    public struct HeartRateMeasurementData
    {
        public static HeartRateMeasurementData Parse(byte[] bytes)
        {
            return new HeartRateMeasurementData(bytes);
        }

        private HeartRateMeasurementData(byte[] bytes)
            : this()
        {
            int offset = 0;
            this.Flags = (HeartRateMeasurementFlags)(sbyte)bytes[0];
            ++offset;
            // With the value-format flag clear the rate is one byte, otherwise two, so the offset
            // after it is 2 or 3.
            if ((this.Flags & HeartRateMeasurementFlags.HeartRateValueFormat) == HeartRateMeasurementFlags.None)
            {
                this.HeartRate = (int)bytes[offset];
                ++offset;
            }
            else
            {
                this.HeartRate = (int)BitConverter.ToUInt16(bytes, offset);
                offset += 2;
            }
            if ((this.Flags & HeartRateMeasurementFlags.HasEnergyExpendedField) != HeartRateMeasurementFlags.None)
            {
                this.HasEnergyExpended = true;
                this.EnergyExpended = (int)BitConverter.ToUInt16(bytes, offset);
                offset += 2;
            }
            else
            {
                this.HasEnergyExpended = false;
                this.EnergyExpended = 0;
            }
            if ((this.Flags & HeartRateMeasurementFlags.HasHeartRateVariabilityValue) != HeartRateMeasurementFlags.None)
            {
                // Every remaining whole pair of bytes becomes one RR interval, kept as the raw
                // 16-bit value, and an odd trailing byte is skipped. Example: a 6-byte packet with
                // a one-byte rate and no energy field leaves offset 2, giving (6-2)/2 = 2
                // intervals.
                int length = (bytes.Length - offset) / 2;
                if (length > 0)
                {
                    int[] rrIntervals = new int[length];
                    for (int i = 0; i < length; ++i)
                    {
                        rrIntervals[i] = (int)BitConverter.ToUInt16(bytes, offset);
                        offset += 2;
                    }
                    this.HasRRIntervals = true;
                    this.RRIntervals = rrIntervals;
                }
                else
                {
                    // After parsing, RRIntervals is an empty array rather than null when there are
                    // none, so the handler's loop and ToString can iterate it.
                    this.HasRRIntervals = false;
                    this.RRIntervals = new int[0];
                }
            }
            else
            {
                this.HasRRIntervals = false;
                this.RRIntervals = new int[0];
            }
        }

        public HeartRateMeasurementFlags Flags { get; private set; }

        public int HeartRate { get; private set; }

        public bool HasEnergyExpended { get; private set; }

        public int EnergyExpended { get; private set; }

        public bool HasRRIntervals { get; private set; }

        public int[] RRIntervals { get; private set; }

        public override string ToString()
        {
            return string.Format("HR: {0} RR: {1}", HeartRate, string.Join(",", RRIntervals));
        }
    }
}
