/*
 * Bit flags for venturi sizes; any can combine, and zero means none is calibrated.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    [Flags]
    public enum VO2SyringeVenturiFlags
    {
        RestingIsCalibrated = 1,
        MediumIsCalibrated = 2,
        LargeIsCalibrated = 4
    }
}
