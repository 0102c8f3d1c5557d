/*
 * Decodes a temperature measurement payload: a flags byte, then a 4-byte IEEE 11073 FLOAT
 * converted to a double and reported in Celsius. Any exception during parsing is logged and
 * swallowed, so callers get an instance whose Temperature is 0.
 */
using System;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.HealthThermometer
{
    internal class HealthThermometerMeasurementData
    {
        public static HealthThermometerMeasurementData Parse(byte[] bytes) => new HealthThermometerMeasurementData(bytes);

        HealthThermometerMeasurementData(byte[] bytes)
        {
            try
            {
                var i = 0;
                Flags = (HealthThermometerMeasurementFlags) unchecked((sbyte) (bytes[0])); i++;

                // BitConverter uses host byte order, which matches the little-endian Bluetooth
                // payload on little-endian hosts.
                var floatValue = BitConverter.ToUInt32(bytes, i); i += 4;
                if (floatValue != 0)
                {
                    double val = FloatToDouble(floatValue);
                    if (double.IsNaN(val) || double.IsInfinity(val))
                        val = 0;

                    // When the units flag is set the value is in Fahrenheit and is converted, so
                    // Temperature holds Celsius either way.
                    if (Flags.HasFlag(HealthThermometerMeasurementFlags.TemperatureUnits))
                        Temperature = MeasurementUnitConverter.Fahrenheit.ToDegressCelsius((float) val);
                    else
                        Temperature = (float) val;
                }
            }
            catch (Exception e)
            {
                Log.Error("failed to parse measurement. " + e.Message, e);
            }
        }

        /// <summary>
        /// IEEE 11073 32-bit FLOAT: a signed 8-bit exponent of ten over a signed 24-bit mantissa;
        /// e.g. 0xFF00016C is 364 x 10^-1 = 36.4. The reserved mantissas give NaN or infinity.
        /// </summary>
        private static double FloatToDouble(uint value)
        {
            int mantissa = (int)(value & 0x00FFFFFF);
            if ((mantissa & 0x00800000) != 0)
            {
                // Sign-extends the 24-bit mantissa: 0xFFFF9C becomes 0xFFFF9C - 0x1000000, which
                // is -100.
                mantissa -= 0x01000000;
            }
            // The top byte is a signed power of ten; 0xFE gives -2, so a mantissa of -100 yields
            // -1.00.
            int exponent = (sbyte)(value >> 24);

            switch (mantissa)
            {
                case 0x007FFFFF: // NaN
                case -0x00800000: // NRes
                case -0x007FFFFE: // reserved
                    return double.NaN;
                case 0x007FFFFE:
                    return double.PositiveInfinity;
                case -0x007FFFFF:
                    return double.NegativeInfinity;
            }

            return mantissa * Math.Pow(10, exponent);
        }

        public HealthThermometerMeasurementFlags Flags { get; }
        public float Temperature { get; }

    }
}
