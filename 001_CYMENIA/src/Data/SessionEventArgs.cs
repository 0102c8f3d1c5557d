/*
 * Event argument types for session notifications: one carries both the new and the previous
 * session on a change, the other wraps a single session.
 */
using System;

namespace CYMENIA.Data
{
    public class SessionChangedEventArgs : EventArgs
    {
        public Session NewSession { get; private set; }
        public Session OldSession { get; private set; }

        public SessionChangedEventArgs(Session newSession, Session oldSession)
        {
            NewSession = newSession;
            OldSession = oldSession;
        }
    }

    public class SessionEventArgs : EventArgs
    {
        public Session Session { get; private set; }

        /// <summary>
        /// The constructor is protected, so instances come only from derived classes; the Session
        /// setter is private, so it stays fixed after construction.
        /// </summary>
        protected SessionEventArgs(Session session)
        {
            Session = session;
        }
    }
}
