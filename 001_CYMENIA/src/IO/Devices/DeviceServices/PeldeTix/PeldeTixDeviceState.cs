namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Idle is the zero value, so a default device state reads as Idle.
    /// </summary>
    public enum PeldeTixDeviceState
    {
        Idle,
        Calibrating,
        Recording
    }
}
