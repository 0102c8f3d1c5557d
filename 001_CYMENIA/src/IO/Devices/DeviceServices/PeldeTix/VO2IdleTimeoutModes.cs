/*
 * Byte-sized idle timeout setting; zero, the default, means Enabled.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum VO2IdleTimeoutModes : byte
    {
        Enabled,
        Disabled
    }
}
