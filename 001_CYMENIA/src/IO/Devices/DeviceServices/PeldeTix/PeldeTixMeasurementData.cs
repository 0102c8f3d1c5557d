/*
 * Decodes a ten-byte device measurement frame into breathing and oxygen-uptake values, using one
 * of two layouts chosen by the version number. Parse runs the private constructor, which reads
 * five 16-bit fields at offsets 0, 2, 4, 6 and 8 and derives the dependent values. Parse keeps the
 * result only if IsDataWithinRange accepts it, and otherwise returns an all-zero struct.
 */
using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    // PeldeTixMeasurementData represents one measurement taken from the device
    public struct PeldeTixMeasurementData
    {
        public float Rf;
        public float Tv;
        public float Ve;
        public float FeO2;
        public float VO2;
        /// <summary>
        /// The constructor sets this to -1 on both of its paths, and nothing here computes it.
        /// </summary>
        public float VO2ByWeight;

        public float ExhaleTemp;
        public float OxygenSensorHumidity;
        public float VentilationVO2;

        // Note: these values are defined by PeldeTix mobile spec;
        // values within the range will indicate that the sensors are correctly calibrating
        // therefore, providing a logical basis for sensor data to be displayed or used elsewhere.
        public bool IsDataWithinRange ()
        {
            // All bounds are exclusive, so any zero field, such as those set for a short or null
            // buffer, fails the check.
            return (Rf > 0 && Rf < 100) &&
                   (Tv > 0 && Tv < 10) &&
                   (Ve > 0 && Ve < 500) &&
                   (FeO2 > 0 && FeO2 < 25) &&
                   (VO2 > 0 && VO2 < 10000);
        }

        public static PeldeTixMeasurementData Parse (byte[] bytes, int version)
        {
            var data = new PeldeTixMeasurementData (bytes, version);

            if (data.IsDataWithinRange ())
            {
                return data;
            }

            Log.Warning ("vo2 data measurement values out of expected range.");
            // A default struct has every field zero, including VO2ByWeight, so callers get 0 here
            // rather than -1.
            return new PeldeTixMeasurementData ();
        }

        private PeldeTixMeasurementData(byte[] bytes, int version)
        {
            if (bytes == null || bytes.Length < 10) 
            {
                Log.Warning("unexpected vo2 measurement byte len");
                Rf = 0;
                Tv = 0;
                Ve = 0;
                FeO2 = 0;
                VO2 = 0;
                ExhaleTemp = 0;
                OxygenSensorHumidity = 0;
                VentilationVO2 = 0;
                // Parse rejects this result because Rf is 0, so the -1 never reaches Parse's
                // callers.
                VO2ByWeight = -1;
            
                return;
            }

            if (version >= 1) // version 2.1.3 f/w
            {
                // BitConverter reads in the platform's byte order; for example, a raw 1523 becomes
                // an Rf of 15.23.
                ushort temp = BitConverter.ToUInt16 (bytes, 0);
                Rf = (float)Math.Round ((temp / 100.0f), 2);

                temp = BitConverter.ToUInt16 (bytes, 2);
                // The high byte holds exhale temperature and the low byte holds humidity; for
                // example, a high byte of 127 gives 127 / 5.08 = 25.0.
                ExhaleTemp = ((temp >> 8) / 5.08f);
                OxygenSensorHumidity = ((temp & 0xFF) / 2.54f);

                temp = BitConverter.ToUInt16 (bytes, 4);
                Ve = (float)Math.Round ((temp / 100.0f), 2);

                temp = BitConverter.ToUInt16 (bytes, 6);
                FeO2 = (float)Math.Round ((temp / 100.0f), 2);

                temp = BitConverter.ToUInt16 (bytes, 8);
                VO2 = temp;

                // This layout carries no tidal volume, so it is derived as Ve / Rf; for example,
                // Ve 30.00 and Rf 15.00 give 2.00.
                Tv = (float)Math.Round ((Ve / Rf), 2);

                // 0 / 0 gives NaN; resetting Tv to 0 still leaves the frame out of range.
                if (Single.IsNaN (Tv))
                {
                    Tv = 0;
                }
            }
            else // old pre-2.1.3 f/w
            {
                ushort index = BitConverter.ToUInt16 (bytes, 0);
                Rf = (float)Math.Round ((index / 100.0f), 2);

                index = BitConverter.ToUInt16 (bytes, 2);
                Tv = (float)Math.Round ((index / 100.0f), 2);

                index = BitConverter.ToUInt16 (bytes, 4);
                Ve = (float)Math.Round ((index / 100.0f), 2);

                index = BitConverter.ToUInt16 (bytes, 6);
                FeO2 = (float)Math.Round ((index / 100.0f), 2);

                index = BitConverter.ToUInt16 (bytes, 8);
                VO2 = index;

                // The old layout has no temperature or humidity field.
                ExhaleTemp = 0;
                OxygenSensorHumidity = 0;
            }

            if (!Single.IsNaN (VO2) && VO2 > 0) // Prevent divide-by-zero.
            {
                // For example, Ve 30 and VO2 1500 give 30 / 1.5 = 20.
                VentilationVO2 = Ve / (VO2 / 1000.0f);
            }
            else
            {
                VentilationVO2 = 0;
            }
        
            VO2ByWeight = -1;
        }
    }
}
