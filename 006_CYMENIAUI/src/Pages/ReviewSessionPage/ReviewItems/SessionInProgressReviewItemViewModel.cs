/*
 * Exposes a session's state as text and whether it is the session the SessionManager currently
 * holds.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class SessionInProgressReviewItemViewModel : ViewModel<Session>
    {
        public SessionInProgressReviewItemViewModel( Session session ) : base( session )
        {
        }

        public string StatusText => Model.State.ToString();

        public bool IsActiveSession
        {
            get
            {
                // The current session is looked up on every read. With no current session the
                // result is false; otherwise sessions are matched by IdentificationEquals.
                Session curSession = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
                return curSession != null && curSession.IdentificationEquals( Model );
            }
        }
    }
}
