using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    /// <summary>
    /// Result of a flow calibration with a syringe: the goal and the statistics of the measured
    /// strokes, all in litres.
    /// </summary>
    public class VmSyringeCalibrationMeasureV2_0
    {
        private const int decimalCount = 3;
        private const float volumeMult = 0.001f;

        private const int byteGoalLength = 16;

        private static TaggedLog LOG = new TaggedLog("VmSyringeCalibrationMeasureV2_0");

        public float GoalVolume { get; private set; }

        public float Mean { get; private set; }

        public float StdDev { get; private set; }

        public float Max { get; private set; }

        public float Min { get; private set; }

        public ushort BreathCount { get; private set; }

        public VO2VenturiSize VenturiSize { get; private set; }

        /// <summary>
        /// Litres to the thousandths the device expects; e.g. 3 L is sent as 3000. Negative values
        /// give 0 and values above 65.535 L give 65535.
        /// </summary>
        public static ushort PrepareSyringeVolumeForTx(float litres)
        {
            var value = Math.Round(litres / volumeMult);
            return (ushort)Math.Min(Math.Max(value, 0), ushort.MaxValue);
        }

        /// <summary>
        /// Needs at least 16 bytes, little-endian: goal, mean, standard deviation, maximum and
        /// minimum volume as unsigned thousandths of a litre, then the breath count and the venturi
        /// size as 16-bit values; the rest is reserved.
        /// </summary>
        public static bool TryParse(byte[] bytes, out VmSyringeCalibrationMeasureV2_0 measurement)
        {
            measurement = new VmSyringeCalibrationMeasureV2_0();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                LOG.Warning("unexpected byte length.");
                return false;
            }

            var converter = new BitConverterBuffer(bytes, 0, "VmSyringeCalibrationMeasureV2_0");
            measurement.GoalVolume = (float)Math.Round(converter.ToUInt16(0, "goal") * volumeMult, decimalCount);
            measurement.Mean = (float)Math.Round(converter.ToUInt16(0, "mean") * volumeMult, decimalCount);
            measurement.StdDev = (float)Math.Round(converter.ToUInt16(0, "stddev") * volumeMult, decimalCount);
            measurement.Max = (float)Math.Round(converter.ToUInt16(0, "max") * volumeMult, decimalCount);
            measurement.Min = (float)Math.Round(converter.ToUInt16(0, "min") * volumeMult, decimalCount);
            measurement.BreathCount = converter.ToUInt16(0, "breaths");
            measurement.VenturiSize = EnumUtil.Convert(converter.ToUInt16(0, "venturi"), VO2VenturiSize.Medium);

            return true;
        }

        public override string ToString()
        {
            return string.Format("SyringeCalibration goal:{0} mean:{1} sd:{2} max:{3} min:{4} breaths:{5} venturi:{6}",
                GoalVolume, Mean, StdDev, Max, Min, BreathCount, VenturiSize);
        }
    }
}
