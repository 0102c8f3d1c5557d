using System.IO;
using System.Threading.Tasks;

namespace CYMENIA.Data.Email
{
    /// <summary>
    /// Wrap each report in BeginEmailGeneration and EndEmailGeneration. Between lengthy steps, poll
    /// IsEmailGenerationCancelled. Call EndEmailGeneration even after a cancel or a failure, so the
    /// data prepared for generation is discarded.
    /// </summary>
    public interface ISessionEmailHelper
    {
        /// <summary>
        /// Returns false when mail cannot be sent, so check it before starting generation.
        /// </summary>
        Task<bool> CanSendMail();

        /// <summary>
        /// Call to signal to the helper that email generation is about to begin. This allows
        /// the helper to setup any data structures or otherwise prepare for email generation.
        /// </summary>
        /// <returns>True if the helper is ready, false otherwise</returns>
        Task<bool> BeginEmailGeneration();

        /// <summary>
        /// Operations can be lengthy so we provide a method to check if someone (the UI) has requested
        /// that we cancelled pending async operations.
        /// </summary>
        /// <returns>True if email generation was cancelled, false otherwise</returns>
        bool IsEmailGenerationCancelled();

        /// <summary>
        /// Call to signal to the helper that email generation has ended. This allows the
        /// helper to discard any data generated as part of email generation.
        /// </summary>
        void EndEmailGeneration();

        /// <summary>
        /// Email an ExerciseSession.
        /// </summary>
        /// <param name="emailData">The data describing the email to send</param>
        Task<bool> SendSessionEmail(EmailData emailData);

        /// <summary>
        /// Create a temporary file containing the data provided.
        /// </summary>
        /// <param name="filename">The filename to use when creating the temporary file</param>
        /// <param name="data">The stream to write to disk</param>
        /// <param name="asUriPath">Return the temporary file path formatted as a Uri string</param>
        /// <returns>The absolute path to the temporary file or empty string if there was a problem</returns>
        string CreateTemporaryFile(string filename, Stream data, bool asUriPath);

        /// <summary>
        /// Takes the same EmailData as SendSessionEmail.
        /// </summary>
        void OpenChartsExternal(EmailData emailData);
    }
}
