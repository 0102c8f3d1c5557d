/*
 * Bits of the 16-bit flags field of a cycling power measurement; most of them mark an optional
 * field as present, so a reader takes each field only when its bit is set.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.CyclingPower
{
    [Flags]
    public enum CyclingPowerMeasurementFlags : ushort
    {
        None = 0,
        PedalPowerBalancePresent = 0x1,
        /// <summary>
        /// Qualifies the balance value rather than marking an extra field.
        /// </summary>
        PedalPowerBalanceReference = 0x2,
        AccumulatedTorquePresent = 0x4,
        AccumulatedTorqueSource = 0x8, // Wheel based
        WheelRevolutionDataPresent = 0x10,
        CrankRevolutionDataPresent = 0x20,
        ExtremeForceMagnitudesPresent = 0x40,
        ExtremeTorqueMagnitudesPresent = 0x80,
        ExtremeAnglesPresent = 0x100,
        TopDeadSpotAnglePresent = 0x200,
        BottomDeadSpotAnglePresent = 0x400,
        AccumulatedEnergyPresent = 0x800,
        OffsetCompsensationIndicator = 0x1000,
        // Reserved
        Reserved = 0x2000

    }
}
