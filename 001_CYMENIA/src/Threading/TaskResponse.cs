/*
 * Outcome of a task; Success is the zero default.
 */
namespace CYMENIA.Threading
{
    public enum TaskResponse
    {
        Success,
        Failure,
        TimedOut,
        Cancelled
    }
}
