/*
 * Byte-sized reporting mode read through ReportingMode, where Calibrator is 0 and OnPerson is 1.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum VO2ReportingMode : byte
    {
        Calibrator,
        OnPerson
    }
}
