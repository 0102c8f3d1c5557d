/*
 * Running speed and cadence flag bits over sbyte; None is zero and each other member is a single
 * bit.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.RunningSpeedCadence
{
    [Flags]
    public enum RunningSpeedCadenceMeasurementFlags : sbyte
    {
        None = 0,
        InstantaneousStrideLengthPresent = 0x1,
        TotalDistancePresent = 0x2,
        WalkingOrRunningStatus = 0x4,
        Reserved = 0x8
    }
}
