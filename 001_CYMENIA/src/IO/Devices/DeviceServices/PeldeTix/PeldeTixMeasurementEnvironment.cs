/*
 * Decodes a ten-byte ambient-conditions frame into pressure, temperature, humidity and oxygen and
 * carbon dioxide levels. Parse runs the private constructor, which reads five 16-bit fields at
 * offsets 0 to 8 and scales them. Parse then returns the result only if IsDataWithinRange accepts
 * it, and otherwise returns an all-zero struct. The version argument is never read.
 */
using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public struct PeldeTixMeasurementEnvironment
    {
        /// <summary>
        /// Scale for every field except pressure; for example, a raw 2093 becomes an AmbientO2 of
        /// 20.93.
        /// </summary>
        public const double DataParseCoef = 0.01;
        /// <summary>
        /// Scale for pressure only; for example, a raw 10132 becomes 1013.2.
        /// </summary>
        public const double DataParseSmallCoef = 0.1;

        public float Pressure;
        public float Temperature;
        public float Humidity;
        public float AmbientO2;
        public float AmbientCO2;

        // Note: these values are defined by PeldeTix mobile spec;
        // values within the range will indicate that the sensors are correctly calibrating
        // therefore, providing a logical basis for sensor data to be displayed or used elsewhere.
        public bool IsDataWithinRange()
        {
           // AmbientO2 must lie strictly between 15 and 25, so the all-zero result of a short
           // buffer always fails.
           return (Pressure > 0 && Pressure < 1200) &&
                  (Temperature > -25 && Temperature < 85) &&
                  (Humidity >= 0 && Humidity <= 100) &&
                  (AmbientO2 > 15 && AmbientO2 < 25) &&
                  (AmbientCO2 >= 0 && AmbientCO2 < 2000);
        }

        public static PeldeTixMeasurementEnvironment Parse(byte[] bytes, int version)
        {
            var data = new PeldeTixMeasurementEnvironment(bytes, version);

            if (data.IsDataWithinRange())
            {
                return data;
            }

            Log.Warning ("vo2 environment measurement values out of expected range.");
            return new PeldeTixMeasurementEnvironment();
        }

        private PeldeTixMeasurementEnvironment(byte[] bytes, int version)
        {
            if (bytes.Length < 10) 
            {
                Log.Warning("unexpected ventilatory measurement byte length.");
                Pressure = 0;
                Temperature = 0;
                Humidity = 0;
                AmbientO2 = 0;
                AmbientCO2 = 0;

                return;
            }

            ushort value = BitConverter.ToUInt16(bytes, 0);
            Pressure = (float)Math.Round(value * DataParseSmallCoef, 2);

            value = BitConverter.ToUInt16(bytes, 2);
            // The raw field is unsigned, so Temperature here is never below zero, even though the
            // range check allows values down to -25.
            Temperature = (float)Math.Round(value * DataParseCoef, 2);

            value = BitConverter.ToUInt16(bytes, 4);
            Humidity = (float)Math.Round(value * DataParseCoef, 2);

            value = BitConverter.ToUInt16(bytes, 6);
            AmbientO2 = (float)Math.Round(value * DataParseCoef, 2);

            value = BitConverter.ToUInt16(bytes, 8);
            AmbientCO2 = (float)Math.Round(value * DataParseCoef, 2);
        }
    }
}
