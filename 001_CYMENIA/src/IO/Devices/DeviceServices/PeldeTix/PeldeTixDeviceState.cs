namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Idle is the zero value, so a default device state reads as Idle. Calibrating is the ambient
    /// gas calibration; the flow (syringe) and tank calibrations follow Recording.
    /// </summary>
    public enum PeldeTixDeviceState
    {
        Idle,
        Calibrating,
        Recording,
        CalibrateFlowSensor,
        CalibrateTank
    }
}
