/*
 * Decodes a 16-byte gas exchange record into expired O2 and CO2 fractions and O2 and CO2 volumes,
 * then derives per-kilogram volumes from the supplied weight. Only the first eight bytes are read,
 * as four 16-bit values in the machine's byte order via BitConverter. TryParse returns false when
 * the length is not exactly 16 or when a decoded value falls outside the limits in
 * UpdateIsDataWithinRange, yet the measurement is still handed back.
 */
using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    public class VmGasExchangeMeasureV2_0
    {
        private const int decimalCount = 2;
        private const double rawValueMult = 0.01d;
        /// <summary>
        /// Volumes arrive in sixths of a unit: raw 1200 becomes 200.
        /// </summary>
        private const double gasExMult = 1d / 6d;

        private const int byteGoalLength = 16;

        private static TaggedLog LOG = new TaggedLog("VmGasExchangeMeasureV2_0");

        public double FeO2 { get; private set; }

        public double FeCO2 { get; private set; }

        public double VO2 { get; private set; }

        public double VCO2 { get; private set; }

        public double VO2ByWeight { get; private set; }

        public double VCO2ByWeight { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        private void UpdateIsDataWithinRange()
        {
            // Both fractions must lie strictly between 0 and 21 and both volumes strictly between
            // 0 and 10000, so a raw zero fails the check; the per-weight values are not checked.
            IsDataWithinRange = FeO2 > 0d && FeO2 < 21d &&
                                FeCO2 > 0d && FeCO2 < 21d &&
                                VO2 > 0d && VO2 < 10000d &&
                                VCO2 > 0d && VCO2 < 10000d;
        }

        public static bool TryParse(byte[] bytes, float weightKg, out VmGasExchangeMeasureV2_0 measurement)
        {
            measurement = new VmGasExchangeMeasureV2_0();

            if (bytes == null || bytes.Length != byteGoalLength)
            {
                Log.Warning("unexpected byte length.");
                return false;
            }

            var ushortValue = BitConverter.ToUInt16(bytes, 0);
            measurement.FeO2 = Math.Round(ushortValue * rawValueMult, 2);

            ushortValue = BitConverter.ToUInt16(bytes, 2);
            measurement.FeCO2 =  Math.Round(ushortValue * rawValueMult, 2);

            ushortValue = BitConverter.ToUInt16(bytes, 4);
            measurement.VO2 = Math.Round(ushortValue * gasExMult, 2);

            ushortValue = BitConverter.ToUInt16(bytes, 6);
            measurement.VCO2 =  Math.Round(ushortValue * gasExMult, 2);

            // A zero weight yields 0 for both per-weight values instead of dividing by zero;
            // otherwise VO2 200 at 80 kg gives 2.5.
            if (Math.Abs(weightKg) > Single.Epsilon)
            {
                measurement.VO2ByWeight =  Math.Round(measurement.VO2 / weightKg, 2);
                measurement.VCO2ByWeight =  Math.Round(measurement.VCO2 / weightKg, 2);
            }
            else
            {
                measurement.VO2ByWeight = 0;
                measurement.VCO2ByWeight = 0;
            }

            measurement.UpdateIsDataWithinRange();

            if (measurement.IsDataWithinRange)
                return true;

            Log.Warning("values out of expected range.");
            return false;
        }

        public override string ToString()
        {
            return String.Format("GasExchange inRange:{0} feo2:{1} vo2:{2}", IsDataWithinRange, FeO2, VO2);
        }
    }
}
