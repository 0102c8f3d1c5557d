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
                // The first byte holds the flags; the 32-bit temperature value starts at offset 1.
                Flags = (HealthThermometerMeasurementFlags) unchecked((sbyte) (bytes[0])); i++;

                var floatValue = BitConverter.ToUInt32(bytes, i); i += 4;
                // A raw value of zero leaves Temperature at 0, which the handler treats as no
                // reading.
                if (floatValue != 0)
                {
                    double val = BLEUtil.FloatToDouble(floatValue);
                    // NaN or infinite decoded values are stored as 0 so they are never reported.
                    if (double.IsNaN(val) || double.IsInfinity(val))
                        val = 0;

                    // The unit flag marks a Fahrenheit reading; it is converted so Temperature is
                    // always in Celsius.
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

        public HealthThermometerMeasurementFlags Flags { get; }
        public float Temperature { get; }

    }
}
