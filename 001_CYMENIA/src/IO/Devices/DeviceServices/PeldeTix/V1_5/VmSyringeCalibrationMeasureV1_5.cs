using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_5
{
    /// <summary>
    /// Result of a flow calibration with a syringe, in litres: goal, mean, standard deviation,
    /// maximum and minimum as unsigned 16-bit thousandths at offsets 0 to 8, then the breath count
    /// at offset 10 and the venturi size at offset 11, one byte each.
    /// </summary>
    public class VmSyringeCalibrationMeasureV1_5
    {
        private const int decimalCount = 3;
        private const float volumeMult = 0.001f;
        private const int byteGoalLength = 12;

        public float GoalVolume { get; private set; }
        public float Mean { get; private set; }
        public float StdDev { get; private set; }
        public float Max { get; private set; }
        public float Min { get; private set; }
        public ushort BreathCount { get; private set; }
        public VO2VenturiSize VenturiSize { get; private set; }

        /// <summary>
        /// Litres to thousandths; e.g. 3 L is sent as 3000. The result is clamped to 0..65535.
        /// </summary>
        public static ushort PrepareSyringeVolumeForTx(float litres)
        {
            var value = Math.Round(litres / volumeMult);
            return (ushort)Math.Min(Math.Max(value, 0), ushort.MaxValue);
        }

        public static bool TryParse(byte[] bytes, out VmSyringeCalibrationMeasureV1_5 measurement)
        {
            measurement = new VmSyringeCalibrationMeasureV1_5();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                Log.Warning("VmSyringeCalibrationMeasureV1_5 null or unexpected byte length");
                return false;
            }

            measurement.GoalVolume = (float)Math.Round(BitConverter.ToUInt16(bytes, 0) * volumeMult, decimalCount);
            measurement.Mean = (float)Math.Round(BitConverter.ToUInt16(bytes, 2) * volumeMult, decimalCount);
            measurement.StdDev = (float)Math.Round(BitConverter.ToUInt16(bytes, 4) * volumeMult, decimalCount);
            measurement.Max = (float)Math.Round(BitConverter.ToUInt16(bytes, 6) * volumeMult, decimalCount);
            measurement.Min = (float)Math.Round(BitConverter.ToUInt16(bytes, 8) * volumeMult, decimalCount);
            measurement.BreathCount = bytes[10];
            measurement.VenturiSize = EnumUtil.Convert(bytes[11], VO2VenturiSize.Medium);
            return true;
        }

        public override string ToString()
        {
            return string.Format("SyringeCalibration goal:{0} mean:{1} sd:{2} max:{3} min:{4} breaths:{5} venturi:{6}",
                GoalVolume, Mean, StdDev, Max, Min, BreathCount, VenturiSize);
        }
    }
}
