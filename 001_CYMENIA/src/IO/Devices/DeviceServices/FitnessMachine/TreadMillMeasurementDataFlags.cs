/*
 * Bit flags for the optional fields in a treadmill data record, one bit each in a ushort up to
 * ForceOnBelt at 0x1000; a record with distance and heart rate carries 0x04 | 0x100 = 0x104.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    [Flags]
    public enum TreadMillMeasurementDataFlags: ushort
    {
        None                    = 0x00,
        MoreDataNotPresent      = 0x01, // if present more data is coming
        AverageSpeed            = 0x02, 
        TotalDistance           = 0x04,
        InclinationSetting      = 0x08,
        ElevationGain           = 0x10,
        InstantPace             = 0x20,
        AveragePace             = 0x40,
        ExpendedEnergy          = 0x80,
        HeartRate               = 0x100,
        MetabolicEquivalent     = 0x200,
        ElapsedTime             = 0x400,
        RemainingTime           = 0x800,
        ForceOnBelt             = 0x1000,
    }
}
