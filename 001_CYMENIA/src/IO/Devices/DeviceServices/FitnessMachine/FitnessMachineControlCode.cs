/*
 * Byte codes for fitness machine control operations, with enums for response results, spin-down
 * status and stop/pause type.
 */
namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    public enum FitnessMachineControlCode : byte
    {
        ReqeustControl = 0x00,
        Reset = 0x01,

        SetTargetSpeed = 0x02,
        SetTargetInclination = 0x03,
        SetTargetResistanceLevel = 0x04,
        SetTargetPower = 0x05,
        SetTargetHeartRate = 0x06,

        StartResume = 0x07,
        StopPause = 0x08,

        SetTargetedExpendedEnergy = 0x09,
        SetTargetedNumberOfSteps = 0x0A,
        SetTargetedNumberOfStrides = 0x0B,
        SetTargetedDistance = 0x0C,
        SetTargetedTrainingTime = 0x0D,
        SetTargetedTimeInTwoHrZone = 0x0E,
        SetTargetedTimeInThreeHrZone = 0x0F,
        SetTargetedTimeInFiveHrZone = 0x10,

        // Added in FTMS 1.1
        SetIndoorBikeSimulationParameters = 0x11,
        SetWheelCircumference = 0x12,
        SetSpinDownControl = 0x13,
        SetTargetedCadence = 0x14,

        /// <summary>
        /// 0x80 lies outside the request range 0x00 to 0x14, so a reply byte cannot be mistaken for
        /// a request.
        /// </summary>
        ResponseCode = 0x80
    }

    /// <summary>
    /// Declared without public, so it is internal, unlike the other enums here.
    /// </summary>
    enum FitnessMachineControlResponseResult : byte
    {
        Reserved = 0x00,
        Succeeded = 0x01,
        NotSupported = 0x2,
        IncorrectParameter = 0x3,
        OperationFailed = 0x4,
        ControlNotAllowed = 0x5
    }

    #region SpinDown
    /// <summary>
    /// Implicitly numbered from 0: None is 0 and StopPedaling is 4.
    /// </summary>
    public enum FitnessMachineSpinDownStatus : byte
    {
        None,
        SpinDownRequested,
        Success,
        Error,
        StopPedaling
    }
    #endregion

    #region StopPause

    /// <summary>
    /// Implicit numbering gives None 0, Stop 1 and Paused 2.
    /// </summary>
    public enum FitnessMachineStopPauseType: byte
    {
        None,
        Stop,
        Paused
    }
    #endregion
}
