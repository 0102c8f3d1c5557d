/*
 * Heart rate measurement flag bits over sbyte; 0x2 and 0x4 have no member.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.HeartRate
{
    [Flags]
    public enum HeartRateMeasurementFlags : sbyte
    {
        None = 0,
        HeartRateValueFormat = 0x1,
        // Sensor Contact Status 2 bits
        HasEnergyExpendedField = 0x8,
        HasHeartRateVariabilityValue = 0x10
    }
}
