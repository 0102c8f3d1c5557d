namespace CYMENIA.Core.Message
{
    /// <summary>
    /// Indicate the optical metric device running in background mode.
    /// </summary>
    public class BackgroundModeMessage
    {
        /// <summary>
        /// Carries no data; subscribers react to the message type alone.
        /// </summary>
        public BackgroundModeMessage() { }
    }
}
