/*
 * Control state for a fitness machine; Uninitialized, 0, is the default.
 */
namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    public enum FTMSControlState
    {
        Uninitialized = 0,
        Success = 1,
        Failed = 2
    }
}
