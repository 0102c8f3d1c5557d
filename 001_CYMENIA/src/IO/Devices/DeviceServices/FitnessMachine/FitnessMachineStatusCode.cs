/*
 * Byte codes for fitness machine status changes, from 0x00 to 0x15 plus ControlPermissionLost at
 * 0xFF.
 */
namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    public enum FitnessMachineStatusCode : byte
    {
        /// <summary>
        /// Reserved and Unknown share 0x00, so the two names denote one value and cannot both
        /// appear as cases in the same switch.
        /// </summary>
        Reserved = 0x00,
        Unknown = 0x00,
        Reset = 0x01,
        StopPauseByUser = 0x02, // Added in 1.1
        SafetyKey = 0x03,
        StartedResumedByUser = 0x04, // Added in 1.1
        TargetSpeedChanged = 0x05,
        TargetInclineChanaged = 0x06,
        TargetResistanceLevelChanged = 0x07,
        TargetPowerChanged = 0x08,
        TargetHeartRateChanged = 0x09,
        TargetedExpendedEnergyChanged = 0x0A,
        TargetedStepsChanged = 0x0B,
        TargetedStridesChanged = 0x0C,
        TargetedDistanceChanged = 0x0D,
        TargetedTrainingTimeChanged = 0x0E,
        TargetedTimeInTwoHrZoneChanged = 0x0F,
        TargetedTimeInThreeHrZoneChanged = 0x10,
        TargetedTimeInFiveHrZoneChanged = 0x11,
        IndoorBikeSimulationParamsChanged = 0x12,
        WheelCircumferenceChanged = 0x13,
        SpinDownStatus = 0x14,
        TargetedCadenceChanged = 0x15,
        ControlPermissionLost = 0xFF
    }
}
