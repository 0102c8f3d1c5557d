/*
 * Decodes a pulse oximeter continuous measurement: a flags byte followed by SpO2 and pulse rate,
 * each a 16-bit value converted through BLEUtil.SFloatToDouble.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PulseOximeter
{
    using System;
    using CYMENIA.IO.Bluetooth;
    using CYMENIA.Util;

    internal class PulseOximeterMeasurementData
    {
        public static PulseOximeterMeasurementData Parse(byte[] bytes)
        {
            return new PulseOximeterMeasurementData(bytes);
        }

        private PulseOximeterMeasurementData(byte[] bytes)
        {
            // Reads bytes 0 to 4, so at least 5 bytes are needed. The flags are stored but not
            // consulted when the values are read.
            this.Flags = (PulseOximeterContinousFlags)bytes[0];
            this.SPO2 = (float)BLEUtil.SFloatToDouble(BitConverter.ToInt16(bytes, 1));
            this.PulseRate = (float)BLEUtil.SFloatToDouble(BitConverter.ToInt16(bytes, 3));
        }

        public PulseOximeterContinousFlags Flags { get; private set; }

        public bool HasSPO2
        {
            get
            {
                // Availability is judged by the decoded value alone: NaN or infinity means absent.
                return !float.IsNaN(this.SPO2) && !float.IsInfinity(this.SPO2);
            }
        }

        public bool HasPulseRate
        {
            get
            {
                return !float.IsNaN(this.PulseRate) && !float.IsInfinity(this.PulseRate);
            }
        }

        public float SPO2 { get; private set; }

        public float PulseRate { get; private set; }
    }
}
