/*
 * Device sub-state values exposed through SubState and SubStateChanged; None is the zero default.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum PeldeTixDeviceSubState
    {
        None = 0,
        FlowDelay = 1,
        Average = 2
    }
}
