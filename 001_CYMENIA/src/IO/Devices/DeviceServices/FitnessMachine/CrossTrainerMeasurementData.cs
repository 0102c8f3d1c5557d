/*
 * Decodes a cross trainer measurement payload in its constructor. The flags field decides which of
 * instant speed, average speed and total distance are present, and each present field is read in
 * turn from a running offset. Absent fields stay zero, and the Has properties recompute presence
 * from the stored flags. A buffer shorter than the flagged fields makes BitConverter throw, and
 * Parse does not catch it.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    public class CrossTrainerMeasurementData
    {
        public static CrossTrainerMeasurementData Parse(byte[] bytes) => new CrossTrainerMeasurementData(bytes);

        CrossTrainerMeasurementData(byte[] bytes)
        {
            int i = 0;
            // Fields follow the 3-byte flags field (low 16 bits decoded) in a fixed order, and offset i
            // advances only past the fields that are present.
            Flags = (CrossTrainerMeasurementDataFlags) BitConverter.ToUInt16(bytes, i); i += 3;

            InstantSpeed = 0f;
            // Presence is inverted for this field: instant speed is in the payload when the
            // MoreDataNotPresent bit is clear.
            if (HasInstantSpeed)
            {
                // Raw values count hundredths, so a raw 1234 gives 12.34.
                InstantSpeed = BitConverter.ToUInt16(bytes, i) * 0.01f; i += 2;
            }

            AverageSpeed = 0f;
            if (HasAverageSpeed)
            {
                AverageSpeed = BitConverter.ToUInt16(bytes, i) * 0.01f; i += 2;
            }

            TotalDistance = 0;
            if (HasTotalDistance)
            {
                ushort w = BitConverter.ToUInt16(bytes, i); i += 2;
                byte b = bytes[i]; i += 1;

                // The distance is a 24-bit value sent as a low word and then a high byte; w 0x1234
                // with b 0x01 gives 0x011234, which is 70196.
                TotalDistance = (((uint)b) << 16) + w;
            }
        }

        public CrossTrainerMeasurementDataFlags Flags { get; }

        public float InstantSpeed { get; }
        public bool HasInstantSpeed => !Flags.HasFlag(CrossTrainerMeasurementDataFlags.MoreDataNotPresent);

        public float AverageSpeed { get; }
        public bool HasAverageSpeed => Flags.HasFlag(CrossTrainerMeasurementDataFlags.AverageSpeed);

        public uint TotalDistance { get; }
        public bool HasTotalDistance => Flags.HasFlag(CrossTrainerMeasurementDataFlags.TotalDistance);
    }
}
