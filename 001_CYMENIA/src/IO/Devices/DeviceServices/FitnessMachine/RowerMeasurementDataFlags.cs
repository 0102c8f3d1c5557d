/*
 * Bit flags for the optional fields in a rower data record, one bit each in a ushort, with units
 * in the trailing comments; for example, 0x0020 | 0x0040 marks both instant and average power.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    [Flags]
    public enum RowerMeasurementDataFlags : ushort
    {
        None                  = 0x0000,
        MoreDataNotPresent    = 0x0001, // More data present
        AverageStrokeRate     = 0x0002, // 2 1/min
        TotalDistance         = 0x0004, // meters
        InstantPace           = 0x0008, // s/500m
        AveragePace           = 0x0010, // s/500m
        InstantPower          = 0x0020, // Watts
        AveragePower          = 0x0040, // Watts
        ResistanceLevel       = 0x0080,
        ExpendedEnergy        = 0x0100,
        HeartRate             = 0x0200, // BPM
        MetabolicEquivalent   = 0x0400, // 10 x Mets
        ElapsedTime           = 0x0800, // Seconds
        RemainingTime         = 0x1000, // Seconds
    }
}
