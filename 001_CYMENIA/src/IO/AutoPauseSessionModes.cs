/*
 * Auto-pause on/off setting; Enabled is the zero default.
 */
namespace CYMENIA.IO
{
    public enum AutoPauseSessionModes
    {
        Enabled,
        Disabled
    }
}
