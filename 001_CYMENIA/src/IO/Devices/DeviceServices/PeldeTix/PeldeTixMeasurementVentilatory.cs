using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Breathing sample decoded from three unsigned 16-bit hundredths, in this order: Rf, Tv, Ve.
    /// The format is the same for every version.
    /// </summary>
    public struct PeldeTixMeasurementVentilatory
    {
        public const double DataParseCoef = 0.01;

        public float Rf;
        public float Tv;
        public float Ve;

        /// <summary>
        /// Every bound is strict, so a zero value fails.
        /// </summary>
        public bool IsDataWithinRange()
        {
            return (Rf > 0 && Rf < 100) &&
                   (Tv > 0 && Tv < 10) &&
                   (Ve > 0 && Ve < 500);
        }

        /// <summary>
        /// A short payload or any value out of range gives default, where every field is 0.
        /// </summary>
        public static PeldeTixMeasurementVentilatory Parse(byte[] bytes, int version)
        {
            var data = new PeldeTixMeasurementVentilatory(bytes, version);

            if (data.IsDataWithinRange())
            {
                return data;
            }

            Log.Warning("vo2 ventilatory measurement values out of expected range.");
            return new PeldeTixMeasurementVentilatory();
        }

        private PeldeTixMeasurementVentilatory(byte[] bytes, int version)
        {
            if (bytes == null || bytes.Length < 6)
            {
                Log.Warning("unexpected ventilatory measurement byte length.");
                Rf = 0;
                Tv = 0;
                Ve = 0;
                return;
            }

            // Hundredths: raw 2050 gives 20.50.
            Rf = (float)Math.Round(BitConverter.ToUInt16(bytes, 0) * DataParseCoef, 2);
            Tv = (float)Math.Round(BitConverter.ToUInt16(bytes, 2) * DataParseCoef, 2);
            Ve = (float)Math.Round(BitConverter.ToUInt16(bytes, 4) * DataParseCoef, 2);
        }
    }
}
