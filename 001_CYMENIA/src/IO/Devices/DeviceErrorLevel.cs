/*
 * Device error severities; None is the zero default, and Fatal is the first real level.
 */
namespace CYMENIA.IO.Devices
{
    public enum DeviceErrorLevel
    {
        None,
        Fatal,
        Warning,
        Calibrating,
        Diagnositic
    }
}
