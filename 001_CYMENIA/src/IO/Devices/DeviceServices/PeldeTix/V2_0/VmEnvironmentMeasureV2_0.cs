using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    public class VmEnvironmentMeasureV2_0
    {
        private const int decimalCount = 2;
        private const double pressureMult = 0.1d;
        private const double rawValueMult = 0.01d;

        private const int byteGoalLength = 16;

        private static TaggedLog LOG = new TaggedLog("VmEnvironmentMeasureV2_0");

        /// <summary>
        /// Pressure (hPa)
        /// </summary>
        public double Pressure { get; private set; }

        /// <summary>
        /// Temperature (Celsius)
        /// </summary>
        public double Temperature { get; private set; }

        /// <summary>
        /// Relative humidity (%)
        /// </summary>
        public double Humidity { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = Pressure > 0d && Pressure < 1200d &&
                                Temperature > -25d && Temperature < 85d &&
                                Humidity >= 0d && Humidity <= 100d;
        }

        /// <summary>
        /// Needs exactly 16 bytes; only the first six are decoded, in machine byte order: pressure
        /// in unsigned tenths of hPa, temperature in signed hundredths of a degree and humidity in
        /// hundredths of a percent.
        /// </summary>
        public static bool TryParse(byte[] bytes, out VmEnvironmentMeasureV2_0 measurement)
        {
            measurement = new VmEnvironmentMeasureV2_0();

            if (bytes == null || bytes.Length != byteGoalLength)
            {
                LOG.Warning("unexpected byte length.");
                return false;
            }

            // Raw 10132 gives 1013.2.
            measurement.Pressure = Math.Round(BitConverter.ToUInt16(bytes, 0) * pressureMult, decimalCount);
            measurement.Temperature = Math.Round(BitConverter.ToInt16(bytes, 2) * rawValueMult, decimalCount);
            measurement.Humidity = Math.Round(BitConverter.ToUInt16(bytes, 4) * rawValueMult, decimalCount);

            measurement.UpdateIsDataWithinRange();

            if (measurement.IsDataWithinRange)
                return true;

            LOG.Warning("values out of expected range.");
            return false;
        }

        public override string ToString()
        {
            return String.Format("Environment inRange:{0} p:{1} t:{2} h:{3}", IsDataWithinRange, Pressure, Temperature, Humidity);
        }
    }
}
