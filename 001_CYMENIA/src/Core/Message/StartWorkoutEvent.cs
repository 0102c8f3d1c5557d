namespace CYMENIA.Core.Message
{
    /// <summary>
    /// Carries no data; receipt of the type is the whole signal.
    /// </summary>
    public class StartWorkoutEvent
    {
        public StartWorkoutEvent() { }
    }
}
