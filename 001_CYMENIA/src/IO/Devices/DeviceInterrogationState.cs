/*
 * Interrogation lifecycle; Waiting is zero, and the last three values are end states.
 */
namespace CYMENIA.IO.Devices
{
    public enum DeviceInterrogationState
    {
        Waiting,
        InProgress,
        Completed,
        Canceled,
        Faulted
    }
}
