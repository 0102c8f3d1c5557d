/*
 * Decodes a gas exchange packet into oxygen and carbon dioxide fractions and volumes, then screens
 * them against fixed ranges. Parse builds the value through the private constructor and returns it
 * only when IsDataWithinRange passes. Otherwise it logs a warning and returns a default instance
 * with every field zero, ByWeight fields included.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    using System;
    using CYMENIA.Common.Diagnostics;

    public struct PeldeTixMeasurementGasExchange
    {
        public const double DataParseCoef = 0.01;
        public const double DataParseSmallCoef = 0.1;

        public float FeO2;
        public float VO2;
        public float VO2ByWeight;
        public float FeCO2;
        public float VCO2;
        public float VCO2ByWeight;

        private PeldeTixMeasurementGasExchange(byte[] bytes, int version)
        {
            // Fewer than 8 bytes yields all-zero fields after a warning. Parse then rejects the
            // result as well, since an FeO2 of 0 is out of range.
            if (bytes.Length < 8)
            {
                Log.Warning("unexpected gas exchange measurement byte length.");
                this.FeO2 = 0;
                this.VO2 = 0;
                this.VO2ByWeight = 0;
                this.FeCO2 = 0;
                this.VCO2 = 0;
                this.VCO2ByWeight = 0;
                return;
            }

            ushort usValue = BitConverter.ToUInt16(bytes, 0);
            // Fractions are scaled by 0.01 and rounded to two places, so raw 2090 gives 20.90. The
            // volumes at offsets 4 and 6 are taken unscaled.
            float raw = (float)Math.Round(usValue * DataParseCoef, 2);
            this.FeO2 = raw;

            usValue = BitConverter.ToUInt16(bytes, 2);
            raw = (float)Math.Round(usValue * DataParseCoef, 2);
            this.FeCO2 = raw;

            usValue = BitConverter.ToUInt16(bytes, 4);
            raw = usValue;
            this.VO2 = raw;

            usValue = BitConverter.ToUInt16(bytes, 6);
            raw = usValue;
            this.VCO2 = raw;
            // The per-weight values are not derived from the packet and carry -1.
            this.VO2ByWeight = -1;
            this.VCO2ByWeight = -1;
        }

        public bool IsDataWithinRange()
        {
            // FeO2 and VO2 must be strictly positive, while FeCO2 and VCO2 may be zero. Every
            // upper bound is exclusive.
            bool isFeO2OutOfRange = (this.FeO2 <= 0 || this.FeO2 >= 21);
            bool isVO2OutOfRange = (this.VO2 <= 0 || this.VO2 >= 10000);
            bool isFeCO2OutOfRange = (this.FeCO2 < 0 || this.FeCO2 >= 15);
            bool isVCO2OutOfRange = (this.VCO2 < 0 || this.VCO2 >= 10000);

            return
                !isFeO2OutOfRange &&
                !isVO2OutOfRange &&
                !isFeCO2OutOfRange &&
                !isVCO2OutOfRange;
        }

        public static PeldeTixMeasurementGasExchange Parse(byte[] bytes, int version)
        {
            PeldeTixMeasurementGasExchange result = new PeldeTixMeasurementGasExchange(bytes, version);
            if (result.IsDataWithinRange())
            {
                return result;
            }

            Log.Warning("vo2 gas exchange measurement values out of expected range.");
            return new PeldeTixMeasurementGasExchange();
        }
    }
}
