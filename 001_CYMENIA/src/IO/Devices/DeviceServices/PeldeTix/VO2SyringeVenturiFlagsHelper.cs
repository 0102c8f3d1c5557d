/*
 * Maps a venturi size to the syringe calibration flag for that size, as an extension method on
 * VO2VenturiSize.
 */
using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public static class VO2SyringeVenturiFlagsHelper
    {
        public static VO2SyringeVenturiFlags GetSyringeFlag(this VO2VenturiSize size)
        {
            switch (size)
            {
                // Small, Medium and any size not listed all share the MediumIsCalibrated flag.
                case VO2VenturiSize.Small:
                case VO2VenturiSize.Medium:
                default:
                    return VO2SyringeVenturiFlags.MediumIsCalibrated;
                case VO2VenturiSize.Large:
                    return VO2SyringeVenturiFlags.LargeIsCalibrated;
                case VO2VenturiSize.Resting:
                    return VO2SyringeVenturiFlags.RestingIsCalibrated;
            }
        }
    }
}
