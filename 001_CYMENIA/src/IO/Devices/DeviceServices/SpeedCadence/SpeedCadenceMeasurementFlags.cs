/*
 * Speed and cadence flag bits saying whether wheel or crank data is present.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.SpeedCadence
{
    [Flags]
    public enum SpeedCadenceMeasurementFlags : sbyte
    {
        None = 0,
        WheelRevolutionDataPresent = 0x1,
        CrankRevolutionDataPresent = 0x2,
        Reserved = 0x4
    }
}
