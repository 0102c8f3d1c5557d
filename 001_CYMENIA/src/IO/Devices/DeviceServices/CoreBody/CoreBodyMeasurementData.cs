/*
 * Decodes one core body temperature payload: a flags byte, then fields that are present only when
 * their flag is set. The fields are read in a fixed order with a running offset. Temperatures come
 * out as Celsius floats, with 0 standing for "no value". Any exception while reading, such as a
 * payload shorter than its flags promise, is logged, and the remaining values stay at 0.
 */
using System;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;

namespace CYMENIA.IO.Devices.DeviceServices.CoreBody
{
    internal class CoreBodyMeasurementData
    {
        public static CoreBodyMeasurementData Parse(byte[] bytes)
        {
            return new CoreBodyMeasurementData(bytes);
        }

        CoreBodyMeasurementData(byte[] bytes)
        {
            // Zero is what the handler treats as "no value", so any field not reached before a
            // failed read stays absent.
            SkinTemperature = 0;
            BodyTemperature = 0;
            CoreData = 0;
            CoreHSI = 0;

            int offset = 0;

            try
            {
                // Body temperature always follows the flags byte directly. BitConverter reads the
                // 16-bit value in the host's byte order.
                this.Flags = (CoreBodyMeasurementFlags)(sbyte)bytes[0]; offset += 1;
                this.BodyTemperature = ParseTemperatureValue(BitConverter.ToUInt16(bytes, offset)); offset += 2;

                // Each optional field moves the offset, so these checks must stay in the same
                // order as the fields in the payload.
                if (Flags.HasFlag(CoreBodyMeasurementFlags.HasSkinTemp))
                {
                    SkinTemperature = ParseTemperatureValue(BitConverter.ToUInt16(bytes, offset)); offset += 2;
                }

                if (Flags.HasFlag(CoreBodyMeasurementFlags.HasCoreReserved))
                {
                    CoreData = BitConverter.ToInt16(bytes, offset); offset += 2;
                }

                if (Flags.HasFlag(CoreBodyMeasurementFlags.HasQuality)) {
                    var quality = bytes[offset]; offset += 1;
                }

                if (Flags.HasFlag(CoreBodyMeasurementFlags.HasHR)) {
                    var hr = bytes[offset]; offset += 1;
                }

                // The HSI byte comes after the optional quality and heart-rate bytes, so those
                // must be stepped over for its offset to be right. The raw value is in tenths, so
                // 57 becomes 5.7. A byte tops out at 255, so the result stays between 0 and 25.5.
                if (Flags.HasFlag(CoreBodyMeasurementFlags.HasHSI)) {
                    var hsi = (float)bytes[offset]; offset += 1;
                    this.CoreHSI = MathUtil.Clamp(0, hsi / 10f, 30);
                }
            }
            catch (Exception e)
            {
                Log.Error("failed to parse measurement. " + e.Message, e);
            }
        }

        /// <summary>
        /// Converts a raw value in hundredths of a degree, so 3712 becomes 37.12. Raw 0 and 0x7FFF
        /// both come back as 0, which callers read as "no reading". When the units flag is set the
        /// value is taken as Fahrenheit and converted, so the result is always Celsius. The method
        /// reads Flags, so it must run after Flags is assigned.
        /// </summary>
        float ParseTemperatureValue(ushort value)
        {
            if (value == 0)
                return 0;

            if (value == 0x7fff)
                return 0;

            float temp = (float)value / 100f;
            if (Flags.HasFlag(CoreBodyMeasurementFlags.TemperatureUnits))
            {
                temp = MeasurementUnitConverter.Fahrenheit.ToDegressCelsius(temp);
            }
            return temp;
        }

        public CoreBodyMeasurementFlags Flags { get; }
        public float BodyTemperature { get; }
        public float SkinTemperature { get; }
        public int CoreData { get; }
        public float CoreHSI { get; }
    }
}
