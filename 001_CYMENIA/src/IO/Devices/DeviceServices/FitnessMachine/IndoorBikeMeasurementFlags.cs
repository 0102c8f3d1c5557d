using System;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    [Flags]
    public enum IndoorBikeMeasurementFlags: ushort
    {
        None                  = 0x0000,
        /// <summary>
        /// The comment and the name give opposite meanings for this bit.
        /// </summary>
        MoreDataNotPresent    = 0x0001, // More data present
        /// <summary>
        /// Raw values are scaled; a raw 1250 means 12.50 m/s.
        /// </summary>
        AverageSpeed          = 0x0002, // 100 x m/s
        InstantCadence        = 0x0004, // 100 x 1/min            
        AverageCadence        = 0x0008, // 100 x 1/min
        TotalDistance         = 0x0010,
        ResistanceLevel       = 0x0020,
        InstantPower          = 0x0040, // Watts
        AveragePower          = 0x0080, // Watts
        ExpendedEnergy        = 0x0100, 
        HeartRate             = 0x0200, // BPM
        /// <summary>
        /// A raw 85 means 8.5 METs.
        /// </summary>
        MetabolicEquivalent   = 0x0400, // 10 x Mets
        ElapsedTime           = 0x0800, // Seconds
        RemainingTime         = 0x1000, // Seconds
    }
}
