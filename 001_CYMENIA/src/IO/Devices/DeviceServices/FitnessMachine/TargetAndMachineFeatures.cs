/*
 * Two 32-bit flag sets for a fitness machine: MachineFeatures covers what it can measure and
 * TargetFeatures which targets it accepts.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    /// <summary>
    /// UserDataSupported at 0x10000 is bit 16, beyond a ushort, so the enum needs a 32-bit base.
    /// </summary>
    [Flags]
    public enum MachineFeatures : UInt32
    {
        None                        = 0x00,
        AverageSpeedSupported       = 0x01,
        CadenceSupported            = 0x02,
        TotalDistanceSupported      = 0x04,
        InclinationSupported        = 0x08,
        ElevationGainSupported      = 0x10,
        PaceSupported               = 0x20,
        StepCountSupported          = 0x40,
        ResistanceLevelSupported    = 0x80,
        StrideCountSupported        = 0x100,
        ExpendedEnergySupported     = 0x200,
        HeartRateSupported          = 0x400,
        MetsSupported               = 0x800,
        ElapsedTimeSupported        = 0x1000,
        RemainingTimeSupported      = 0x2000,
        PowerSupported              = 0x4000,
        ForceOnBeltSupported        = 0x8000,
        UserDataSupported           = 0x10000
    }

    /// <summary>
    /// Bits here are independent of MachineFeatures: InclinationSupported is 0x08 there but 0x02
    /// here, so a value from one set cannot be read as the other.
    /// </summary>
    [Flags]
    public enum TargetFeatures : UInt32
    {
        None                        = 0x00,
        SpeedSupported              = 0x01,
        InclinationSupported        = 0x02,
        ResistanceSupported         = 0x04,
        PowerSupported              = 0x08,
        HeartRateSupported          = 0x10,
        ExpendedEnergySupported     = 0x20,
        StepNumberSupported         = 0x40,
        StrideNumberSupported       = 0x80,
        DistanceSupported           = 0x100,
        TrainingTimeSupported       = 0x200,
        TimeInTwoHRZoneSupported    = 0x400,
        TimeInThreeHRZoneSupported  = 0x800,
        TimeInFiveHRZoneSupported   = 0x1000,
        IndoorBikeSimulationSupported= 0x2000,
        WheelCircumferenceSupported = 0x4000,
        SpinDownControlSupported    = 0x8000,
        /// <summary>
        /// Bit 16, like UserDataSupported, so a 16-bit store would drop it.
        /// </summary>
        CadenceConfigSupported      = 0x10000
    }
}
