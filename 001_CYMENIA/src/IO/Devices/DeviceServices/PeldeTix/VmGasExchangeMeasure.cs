using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Oxygen values of one breath: FeO2 in unsigned 16-bit hundredths at offset 0 and VO2 in
    /// whole mL/min at offset 2, in machine byte order; bytes past the fourth are ignored.
    /// </summary>
    public class VmGasExchangeMeasure<T> where T : VmGasExchangeMeasure<T>, new()
    {
        private const int decimalCount = 2;
        private const float rawValueMult = 0.01f;
        private const int byteGoalLength = 4;

        /// <summary>
        /// Fractional concentration of O2 in the expired gas (%)
        /// </summary>
        public float FeO2 { get; private set; }
        /// <summary>
        /// Oxygen uptake (mL/min)
        /// </summary>
        public float VO2 { get; private set; }
        /// <summary>
        /// Oxygen uptake normalized by weight (mL/kg/min)
        /// </summary>
        public float VO2ByWeight { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        /// <summary>
        /// Bounds are strict, so a zero reading fails; VO2ByWeight is not checked.
        /// </summary>
        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = FeO2 > 0 && FeO2 < 25
                             && VO2 > 0 && VO2 < 10000;
        }

        public static bool TryParse(byte[] bytes, float weightKg, out T measurement)
        {
            measurement = new T();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                Log.Warning(typeof(T).Name + " null or unexpected byte length");
                return false;
            }

            measurement.FeO2 = (float)Math.Round(BitConverter.ToUInt16(bytes, 0) * rawValueMult, decimalCount);
            measurement.VO2 = BitConverter.ToUInt16(bytes, 2);

            // A zero weight yields 0 rather than dividing by zero; e.g. 3000 mL/min at 75 kg gives
            // 40.00.
            if (Math.Abs(weightKg) > float.Epsilon)
            {
                measurement.VO2ByWeight = (float)Math.Round(measurement.VO2 / weightKg, decimalCount);
            }
            else
            {
                measurement.VO2ByWeight = 0f;
            }

            measurement.UpdateIsDataWithinRange();
            if (measurement.IsDataWithinRange)
            {
                return true;
            }

            Log.Warning(typeof(T).Name + " values out of expected range.");
            return false;
        }

        public override string ToString()
        {
            return String.Format("GasExchange inRange:{0} feo2:{1} vo2:{2}", IsDataWithinRange, FeO2, VO2);
        }
    }
}
