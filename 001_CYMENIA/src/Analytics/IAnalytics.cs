using CYMENIA.Cloud;
using CYMENIA.Data;
using CYMENIA.Common.Translation;

namespace CYMENIA.Analytics {
    /// <summary>
    /// Interface for handling analytics
    /// </summary>
    public interface IAnalytics {
        /// <summary>
        /// Turns sending of events on or off for this sink.
        /// </summary>
        void SetEnabled(bool enabled);
        /// <summary>
        /// Track a screen view event
        /// </summary>
        /// <param name="viewName"></param>
        void TrackScreenView(string viewName);
        /// <summary>
        /// Track a training session start event
        /// </summary>
        /// <param name="session"></param>
        void TrackSessionStart(Session session);
        /// <summary>
        /// Track a training session finish event
        /// </summary>
        /// <param name="session"></param>
        void TrackSessionFinish(Session session);
        /// <summary>
        /// Track a training session review (view tab click) event
        /// </summary>
        /// <param name="session"></param>
        void TrackSessionReview(Session session);

        /// <summary>
        /// Track a training session export event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="landId"></param>
        void TrackExportReport(Session session, TranslationLangID landId);
        /// <summary>
        /// Set the logged in cloud user
        /// </summary>
        /// <param name="user"></param>
        void SetCloudUser(UserAccountModel user);

        /// <summary>
        /// Track a session cleanup event
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="isLongStale"></param>
        /// <param name="isShortStale"></param>
        /// <param name="isEndTimeStale"></param>
        void TrackSessionCleanup(string sessionId, bool isLongStale, bool isShortStale, bool isEndTimeStale);

        /// <summary>
        /// These events carry no parameters.
        /// </summary>
        void TrackMoveAthlete();
        void TrackMoveSession();
    }
}
