using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    public class VmVentilatoryMeasureV2_0
    {
        private const int decimalCount = 2;
        private const double rawValueMult = 0.01d;

        private const int byteGoalLength = 16;

        private static TaggedLog LOG = new TaggedLog("VmVentilatoryMeasureV2_0");

        public double Rf { get; private set; }

        public double Tv { get; private set; }

        public double Ve { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        /// <summary>
        /// Bounds are exclusive, so a zero reading fails.
        /// </summary>
        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = Rf > 0d && Rf < 100d &&
                                Tv > 0d && Tv < 10d &&
                                Ve > 0d && Ve < 500d;
        }

        /// <summary>
        /// Needs exactly 16 bytes, yet only the first six are decoded, in machine byte order: Rf, Tv
        /// and Ve in hundredths. When the range check fails, measurement still holds the parsed
        /// values.
        /// </summary>
        public static bool TryParse(byte[] bytes, out VmVentilatoryMeasureV2_0 measurement)
        {
            measurement = new VmVentilatoryMeasureV2_0();

            if (bytes == null || bytes.Length != byteGoalLength)
            {
                LOG.Warning("unexpected byte length.");
                return false;
            }

            // Raw 2250 gives 22.5.
            measurement.Rf = Math.Round(BitConverter.ToUInt16(bytes, 0) * rawValueMult, decimalCount);
            measurement.Tv = Math.Round(BitConverter.ToUInt16(bytes, 2) * rawValueMult, decimalCount);
            measurement.Ve = Math.Round(BitConverter.ToUInt16(bytes, 4) * rawValueMult, decimalCount);

            measurement.UpdateIsDataWithinRange();

            if (measurement.IsDataWithinRange)
                return true;

            LOG.Warning("values out of expected range.");
            return false;
        }

        public override string ToString()
        {
            return String.Format("Ventilatory inRange:{0} rf:{1} tv:{2} ve:{3}", IsDataWithinRange, Rf, Tv, Ve);
        }
    }
}
