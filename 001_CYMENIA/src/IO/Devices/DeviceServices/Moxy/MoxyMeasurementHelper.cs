/*
 * Holds the accepted ranges for muscle oxygen readings and checks a pair of values against them.
 */
namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    using CYMENIA.Common.Diagnostics;

    public static class MoxyMeasurementHelper
    {
        public const float MOXY_SMO2_MIN = 0.1f;
        public const float MOXY_SMO2_MAX = 100;

        public const float MOXY_THb_MAX = 20;
        public const float MOXY_THb_MIN = 5;

        /// <summary>
        /// Both bounds are inclusive and both values must pass: 65.5 and 12.0 pass, while a THb of
        /// 4.9 rejects the pair.
        /// </summary>
        public static bool IsValidMeasurement(float smo2, float thb)
        {
            bool isSmo2Valid = smo2 >= MOXY_SMO2_MIN && smo2 <= MOXY_SMO2_MAX;
            bool isThbValid = thb >= MOXY_THb_MIN && thb <= MOXY_THb_MAX;
            return isSmo2Valid && isThbValid;
        }
    }
}
