using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_5
{
    /// <summary>
    /// Result of an ambient gas calibration: the O2 sensor reading and the conditions it was taken
    /// in. Six unsigned 16-bit fields in machine byte order: ADC value, ADC coefficient in
    /// millionths, pressure in tenths of hPa, temperature, O2 thermistor and humidity in
    /// hundredths.
    /// </summary>
    public class VmGasCalibrationMeasureV1_5
    {
        private const int decimalCount = 2;
        private const double rawValueMult = 0.01d;
        private const double pressureMult = 0.1d;
        private const double coefficientMult = 0.000001d;
        private const int byteGoalLength = 12;

        public double AdcValue { get; private set; }
        public double AdcCoefficient { get; private set; }
        public double Pressure { get; private set; }
        public double Temperature { get; private set; }
        public double O2Thermistor { get; private set; }
        public double Humidity { get; private set; }

        public static bool TryParse(byte[] bytes, out VmGasCalibrationMeasureV1_5 measurement)
        {
            measurement = new VmGasCalibrationMeasureV1_5();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                Log.Warning("VmGasCalibrationMeasureV1_5 null or unexpected byte length");
                return false;
            }

            measurement.AdcValue = BitConverter.ToUInt16(bytes, 0);
            measurement.AdcCoefficient = Math.Round(BitConverter.ToUInt16(bytes, 2) * coefficientMult, 6);
            measurement.Pressure = Math.Round(BitConverter.ToUInt16(bytes, 4) * pressureMult, decimalCount);
            measurement.Temperature = Math.Round(BitConverter.ToUInt16(bytes, 6) * rawValueMult, decimalCount);
            measurement.O2Thermistor = Math.Round(BitConverter.ToUInt16(bytes, 8) * rawValueMult, decimalCount);
            measurement.Humidity = Math.Round(BitConverter.ToUInt16(bytes, 10) * rawValueMult, decimalCount);
            return true;
        }

        public override string ToString()
        {
            return string.Format("GasCalibration adc:{0} coef:{1} p:{2} t:{3} th:{4} h:{5}",
                AdcValue, AdcCoefficient, Pressure, Temperature, O2Thermistor, Humidity);
        }
    }
}
