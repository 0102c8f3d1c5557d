using CYMENIA.Data.Model;

namespace CYMENIA.Data
{
    /// <summary>
    /// A session's recording state changed from OldState to NewState.
    /// </summary>
    public class SessionStateChangedEventArgs : SessionEventArgs
    {
        public SessionStateChangedEventArgs(Session session, SessionState newState, SessionState oldState)
            : base(session)
        {
            NewState = newState;
            OldState = oldState;
        }

        public SessionState NewState { get; }

        public SessionState OldState { get; }
    }
}
