namespace CYMENIA.Data.Model
{
    /// <summary>
    /// Convenience enumeration for understanding the general state of an ExerciseSession.
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// The ExerciseSession has not yet been recorded or resumed.
        /// </summary>
        Ready,

        /// <summary>
        /// The ExerciseSession has been recorded or resumed.
        /// </summary>
        Recording,

        /// <summary>
        /// The ExerciseSession has been paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The ExerciseSession has been completed and can no longer be recorded or resumed.
        /// </summary>
        Complete
    }
}
