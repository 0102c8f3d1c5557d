/*
 * Tank calibration states exposed through TankState; None, the first member, is the zero default.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum TankCalibrationState
    {
        None,
        WithinRange,
        UnderPressure,
        OverPressure,
        AwaitingGas,
        FlowFinished
    }
}
