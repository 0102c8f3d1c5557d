/*
 * Lets long-running work report progress text with a percentage, report errors, and poll for
 * cancellation.
 */
namespace CYMENIA.Util
{
    public interface IProgressCallback
    {
        void OnUpdateProgress(string details, float progressPercentage);
        void OnUpdateError(string details);
        bool OnCheckIfCancelled();
    }
}
