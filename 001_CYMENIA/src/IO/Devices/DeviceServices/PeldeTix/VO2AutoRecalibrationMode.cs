/*
 * Byte-sized setting; Enabled is zero, so a default value means enabled.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum VO2AutoRecalibrationMode : byte
    {
        Enabled,
        Disabled
    }
}
