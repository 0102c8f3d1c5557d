/*
 * Breath phase; Inhale, not None, is the zero default.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum BreathState
    {
        Inhale,
        None,
        Exhale,
    }
}
