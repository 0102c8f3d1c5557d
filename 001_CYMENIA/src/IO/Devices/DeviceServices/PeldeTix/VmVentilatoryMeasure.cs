using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Breathing values of one breath: three unsigned 16-bit hundredths at offsets 0, 2 and 4, in
    /// machine byte order; bytes past the sixth are ignored.
    /// </summary>
    public class VmVentilatoryMeasure<T> where T : VmVentilatoryMeasure<T>, new()
    {
        private const int decimalCount = 2;
        private const float rawValueMult = 0.01f;
        private const int byteGoalLength = 6;

        /// <summary>
        /// Respiratory rate (breaths/min)
        /// </summary>
        public float Rf { get; private set; }
        /// <summary>
        /// Tidal volume (L/breath)
        /// </summary>
        public float Tv { get; private set; }
        /// <summary>
        /// Minute ventilation (L/min)
        /// </summary>
        public float Ve { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        /// <summary>
        /// Every bound is strict, so a zero value fails the check.
        /// </summary>
        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = Rf > 0 && Rf < 100
                             && Tv > 0 && Tv < 10
                             && Ve > 0 && Ve < 500;
        }

        /// <summary>
        /// measurement is never null; after a length failure every value is zero, after a range
        /// failure it still holds the parsed values.
        /// </summary>
        public static bool TryParse(byte[] bytes, out T measurement)
        {
            measurement = new T();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                Log.Warning(typeof(T).Name + " null or unexpected byte length");
                return false;
            }

            // Raw 1850 gives 18.50.
            measurement.Rf = (float)Math.Round(BitConverter.ToUInt16(bytes, 0) * rawValueMult, decimalCount);
            measurement.Tv = (float)Math.Round(BitConverter.ToUInt16(bytes, 2) * rawValueMult, decimalCount);
            measurement.Ve = (float)Math.Round(BitConverter.ToUInt16(bytes, 4) * rawValueMult, decimalCount);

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
            return String.Format("Ventilatory inRange:{0} rf:{1} tv:{2} ve:{3}", IsDataWithinRange, Rf, Tv, Ve);
        }
    }
}
