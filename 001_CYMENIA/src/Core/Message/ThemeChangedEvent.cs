namespace CYMENIA.Core.Message
{
    /// <summary>
    /// Fired when system theme changed that doesnt explicitly change the app theme
    /// </summary>
    public class ThemeChangedEvent
    {
        /// <summary>
        /// Carries no data; receipt of the type is the whole signal.
        /// </summary>
        public ThemeChangedEvent() { }
    }
}
