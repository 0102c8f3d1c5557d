using System;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_3
{
    /// <summary>
    /// Legacy modes of the PeldeTix and earlier exercise mask products.
    /// </summary>
    public class VmLegacyMeasure
    {
        /// <summary>
        /// Raw fields are hundredths rounded to two places; e.g. raw 1850 becomes 18.50.
        /// </summary>
        private const int decimalCount      = 2;
        private const float rawValueMult    = 0.01f;
        /// <summary>
        /// Five 16-bit fields at offsets 0, 2, 4, 6 and 8; bytes past the tenth are ignored.
        /// </summary>
        private const int byteGoalLength    = 10;

        /// <summary>
        /// Respiratory rate (rpm)
        /// </summary>
        /// <remarks>Also known as breath rate (rpm) or breathing rate (per minute, and abbreviated as /min)</remarks>
        public float Rf { get; private set; }
        /// <summary>
        /// Tidal volume (L/breath)
        /// </summary>
        public float Tv { get; private set; }
        /// <summary>
        /// Minute ventilation (L/min)
        /// </summary>
        public float Ve { get; private set; }
        /// <summary>
        /// Fractional concentration of O2 in the expired gas (%)
        /// </summary>
        public float FeO2 { get; private set; }
        /// <summary>
        /// Oxygen uptake (mL/min)
        /// </summary>
        public float VO2 { get; private set; }
        /// <summary>
        /// Oxygen uptake normalized by weight (mL/kg/min)
        /// </summary>
        public float VO2ByWeight { get; private set; }
        /// <summary>
        /// Exhale Temperature in Celcius
        /// </summary>
        public float ExhaleTemp { get; private set; }
        /// <summary>
        /// Oxygen Sensor Humidity
        /// </summary>
        public float OxygenSensorHumidity { get; private set; }
        /// <summary>
        /// Equivalent of Oxygen (L/L)
        /// </summary>
        public float EqO2 { get; private set; }
        /// <summary>
        /// Gets whether measured data on parsing is within range.
        /// </summary>
        public bool IsDataWithinRange { get; private set; }
        /// <summary>
        /// Whether measure is flow only (i.e., doesn't include O2 measures)
        /// </summary>
        /// <remarks>
        /// FeO2 and VO2 will always report 22 in flow only mode.
        /// </remarks>
        public bool IsFlowOnly { get; private set; }

        /// <summary>
        /// Every bound is strict, so any of these five values at zero fails the check; EqO2,
        /// VO2ByWeight, temperature and humidity are not checked.
        /// </summary>
        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = Rf > 0 && Rf < 100
                             && Tv > 0 && Tv < 10
                             && Ve > 0 && Ve < 500
                             && FeO2 > 0 && FeO2 < 25
                             && VO2 > 0 && VO2 < 10000;
        }

        private void UpdateIsFlowOnly()
        {
            // Comparing with double.Epsilon makes this an exact match on 22; either FeO2 or VO2 at
            // 22 is enough.
            IsFlowOnly = Math.Abs(FeO2 - 22) < double.Epsilon
                      || Math.Abs(VO2 - 22) < double.Epsilon;
        }

        public static bool TryParse(byte[] bytes, float weightKg, out VmLegacyMeasure data)
        {
            // Always assigned, so callers get a non-null object even on failure; after a length
            // failure every value is zero.
            data = new VmLegacyMeasure();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                Log.Warning("VmLegacyMeasure null or unexpected byte length");
                return false;
            }

            ushort rawbytes = BitConverter.ToUInt16(bytes, 0);
            data.Rf = (float)Math.Round((float)rawbytes * rawValueMult, decimalCount);

            rawbytes = BitConverter.ToUInt16(bytes, 2);
            // High byte is exhale temperature and low byte humidity; e.g. 0x7F32 gives 127 / 5.08
            // = 25.0 and 50 / 2.54 ≈ 19.7.
            data.ExhaleTemp = (float)(rawbytes >> 8) / 5.08f;
            data.OxygenSensorHumidity = (float)(rawbytes & 0xff) / 2.54f;

            rawbytes = BitConverter.ToUInt16(bytes, 4);
            data.Ve = (float)Math.Round((float)rawbytes * rawValueMult, decimalCount);

            rawbytes = BitConverter.ToUInt16(bytes, 6);
            data.FeO2 = (float)Math.Round((float)rawbytes * rawValueMult, decimalCount);

            rawbytes = BitConverter.ToUInt16(bytes, 8);
            // VO2 is used unscaled, in mL/min.
            data.VO2 = (float)rawbytes;

            // Tv is derived as Ve / Rf, with zero rate giving 0 rather than infinity; e.g. Ve
            // 30.00 and Rf 20.00 give 1.50.
            if (Math.Abs(data.Rf) > double.Epsilon)
            {
                data.Tv = (float)Math.Round(data.Ve / data.Rf, decimalCount);
            }
            else
            {
                data.Tv = 0f;
            }

            if (Math.Abs(data.VO2) > double.Epsilon)
            {
                // Litres ventilated per litre of O2; e.g. Ve 30 L/min over 1500 mL/min (1.5 L)
                // gives 20.
                data.EqO2 = data.Ve / MeasurementUnitConverter.Millilitre.ToLitre(data.VO2);
            }
            else
            {
                data.EqO2 = 0f;
            }

            // A zero weight yields 0 rather than dividing by zero; e.g. 3000 mL/min at 75 kg gives
            // 40.00.
            if (Math.Abs(weightKg) > double.Epsilon)
            {
                data.VO2ByWeight = (float)Math.Round(data.VO2 / weightKg, decimalCount);     
            }
            else
            {
                data.VO2ByWeight = 0f;
            }

            data.UpdateIsDataWithinRange();
            data.UpdateIsFlowOnly();

            // On false the object still holds every parsed value.
            if (data.IsDataWithinRange)
            {
                return true;
            }
            else
            {
                Log.Warning("VmLegacyMeasure values out of expected range.");
                return false;
            }
        }
    }
}
