/*
 * Computes the great-circle distance in kilometers between two points given in degrees, using the
 * spherical law of cosines.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    public static class GeoLocationUtil
    {
        public static double CalculateDistance(
            double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd)
        {
            // Identical points return 0 at once instead of taking Acos of a sum that rounding can
            // push just above 1.
            if (latitudeEnd == latitudeStart && longitudeEnd == longitudeStart)
            {
                return 0d;
            }

            double theta = Math.PI * latitudeStart / 180.0;
            double phi = Math.PI * latitudeEnd / 180.0;
            double longitude_diff = longitudeStart - longitudeEnd;
            double longitude_diff_rad = Math.PI * longitude_diff / 180.0;

            // The arc in degrees times 60 times 1.1515 gives statute miles; one degree of arc is
            // 69.09 miles, which the final step turns into about 111.19 km.
            var val = Math.Acos(
                (Math.Sin(theta) * Math.Sin(phi)) +
                (Math.Cos(theta) * Math.Cos(phi) * Math.Cos(longitude_diff_rad))
                ) * 180.0 / Math.PI * 60.0 * 1.1515;

            // Any NaN, infinite or negative result is reported as 0.
            if (double.IsNaN(val) || double.IsInfinity(val) || double.IsNegativeInfinity(val) || double.IsPositiveInfinity(val) || val < 0)
                return 0;

            return val * 1.609344;   // Miles to kilometers
        }
    }
}
