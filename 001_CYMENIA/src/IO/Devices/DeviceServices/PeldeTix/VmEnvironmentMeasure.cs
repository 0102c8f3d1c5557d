using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Sensor surroundings: pressure in unsigned 16-bit tenths of hPa at offset 0, temperature in
    /// signed 16-bit hundredths of a degree Celsius at offset 2 and humidity in unsigned 16-bit
    /// hundredths of a percent at offset 4, in machine byte order.
    /// </summary>
    public class VmEnvironmentMeasure<T> where T : VmEnvironmentMeasure<T>, new()
    {
        private const int decimalCount = 2;
        private const float pressureMult = 0.1f;
        private const float rawValueMult = 0.01f;
        private const int byteGoalLength = 6;

        /// <summary>
        /// Pressure (hPa)
        /// </summary>
        public float Pressure { get; private set; }
        /// <summary>
        /// Temperature (Celsius)
        /// </summary>
        public float Temperature { get; private set; }
        /// <summary>
        /// Relative humidity (%)
        /// </summary>
        public float Humidity { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = Pressure > 0 && Pressure < 1200
                             && Temperature > -25 && Temperature < 85
                             && Humidity >= 0 && Humidity <= 100;
        }

        public static bool TryParse(byte[] bytes, out T measurement)
        {
            measurement = new T();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                Log.Warning(typeof(T).Name + " null or unexpected byte length");
                return false;
            }

            // Raw 10132 gives 1013.2 hPa; raw -150 gives -1.50 degrees.
            measurement.Pressure = (float)Math.Round(BitConverter.ToUInt16(bytes, 0) * pressureMult, decimalCount);
            measurement.Temperature = (float)Math.Round(BitConverter.ToInt16(bytes, 2) * rawValueMult, decimalCount);
            measurement.Humidity = (float)Math.Round(BitConverter.ToUInt16(bytes, 4) * rawValueMult, decimalCount);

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
            return String.Format("Environment inRange:{0} p:{1} t:{2} h:{3}", IsDataWithinRange, Pressure, Temperature, Humidity);
        }
    }
}
