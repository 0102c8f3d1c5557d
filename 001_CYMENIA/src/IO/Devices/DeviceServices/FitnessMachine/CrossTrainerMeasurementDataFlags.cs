using System;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    [Flags]
    public enum CrossTrainerMeasurementDataFlags : ushort
    {
        None                    = 0x00,
        /// <summary>
        /// The comment and the name give opposite meanings for this bit.
        /// </summary>
        MoreDataNotPresent      = 0x01, // if present more data is coming
        AverageSpeed            = 0x02, // m/s
        TotalDistance           = 0x04,
        StepCount               = 0x08, // Steps/min
        StrideCount             = 0x10 // Strides
    }
}
