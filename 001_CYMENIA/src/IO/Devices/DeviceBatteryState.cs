/*
 * Battery level buckets plus Charging; None is the zero default.
 */
namespace CYMENIA.IO.Devices
{
    public enum DeviceBatteryState
    {
        None,
        Empty,
        Charging,
        Low,
        Medium,
        High,
        Full
    }
}
