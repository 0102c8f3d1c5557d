/*
 * Decodes a muscle oxygen packet made of four unsigned 16-bit fields read with BitConverter: a
 * sensor count, the current and previous saturation, and total haemoglobin. Saturation raw values
 * are scaled by 0.1 and haemoglobin by 1/200. Each result is rounded to two places and then
 * clamped.
 */
namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    using System;
    using CYMENIA.IO.Bluetooth;

    public class MoxyMeasurementData
    {
        public MoxyMeasurementData()
        {
        }

        public static MoxyMeasurementData Parse(byte[] bytes)
        {
            return new MoxyMeasurementData(bytes);
        }

        /// <summary>
        /// Needs at least 8 bytes; a shorter array makes BitConverter throw, and nothing here
        /// catches it.
        /// </summary>
        private MoxyMeasurementData(byte[] bytes)
        {
            int offset = 0;
            this.SensorCount = BitConverter.ToUInt16(bytes, offset);
            offset += 2;

            ushort value = BitConverter.ToUInt16(bytes, offset);
            // Example: raw 655 gives 65.5 percent.
            this.CurrentSaturatedHemoglobinPercentage = (float)Math.Round(value * 0.1f, 2);
            offset += 2;

            value = BitConverter.ToUInt16(bytes, offset);
            this.PreviousSaturatedHemoglobinPercentage = (float)Math.Round(value * 0.1f, 2);
            offset += 2;

            value = BitConverter.ToUInt16(bytes, offset);
            // Example: raw 2400 gives 12.0.
            this.TotalHemoglobinConcentration = (float)Math.Round(value / 200f, 2);

            // Clamping comes after scaling and bounds saturation to 0..100 and haemoglobin to
            // 0..20, so a raw saturation of 2000 reads as 100.
            this.CurrentSaturatedHemoglobinPercentage = Math.Min(Math.Max(this.CurrentSaturatedHemoglobinPercentage, 0), 100);
            this.PreviousSaturatedHemoglobinPercentage = Math.Min(Math.Max(this.PreviousSaturatedHemoglobinPercentage, 0), 100);
            this.TotalHemoglobinConcentration = Math.Min(Math.Max(this.TotalHemoglobinConcentration, 0), 20);
        }

        public ushort SensorCount { get; private set; }

        public float CurrentSaturatedHemoglobinPercentage { get; private set; }

        public float PreviousSaturatedHemoglobinPercentage { get; private set; }

        public float TotalHemoglobinConcentration { get; private set; }
    }
}
