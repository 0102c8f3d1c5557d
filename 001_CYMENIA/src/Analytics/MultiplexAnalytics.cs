/*
 * Forwards each analytics call to a list of IAnalytics providers in the order they were
 * registered, so a caller holds one object while several back ends receive the same events.
 * Providers come from the constructor's params array and from later Register calls, and nothing
 * removes them.
 */
using System.Collections.Generic;
using CYMENIA.Cloud;
using CYMENIA.Data;
using CYMENIA.Common.Translation;

namespace CYMENIA.Analytics {
    public class MultiplexAnalytics: IAnalytics {
        /// <summary>
        /// Iterated with List.ForEach in every forwarding method, so an exception thrown by one
        /// provider keeps the providers after it from receiving that call.
        /// </summary>
        List<IAnalytics> _providers = new List<IAnalytics>();

        /// <summary>
        /// A null array returns early and leaves the list empty, so every call does nothing until
        /// Register is used.
        /// </summary>
        public MultiplexAnalytics(params IAnalytics[] providers) {
            if (providers == null) {
                return;
            }
            foreach (var provider in providers) {
                this.Register(provider);
            }
        }

        public void SetEnabled(bool enable) {
            _providers.ForEach(x => x.SetEnabled(enable));
        }

        /// <summary>
        /// No duplicate check: a provider registered twice receives each event twice.
        /// </summary>
        public void Register(IAnalytics analytics) {
            _providers.Add(analytics);
        }

        public void SetCloudUser(UserAccountModel user) {
            _providers.ForEach(x => x.SetCloudUser(user));
        }
        /// <summary>
        /// Null sessions and empty view names are dropped here before any provider is called;
        /// cleanup and move events are forwarded without checks.
        /// </summary>
        public void TrackExportReport(Session session, TranslationLangID landId) {
            if (session == null) {
                return;
            }
            _providers.ForEach(x => x.TrackExportReport(session, landId));
        }

        public void TrackScreenView(string viewName) {
            if (string.IsNullOrEmpty(viewName)) {
                return;
            }
            _providers.ForEach(x => x.TrackScreenView(viewName));
        }

        public void TrackSessionFinish(Session session) {
            if (session == null) {
                return;
            }
            _providers.ForEach(x => x.TrackSessionFinish(session));
        }

        public void TrackSessionReview(Session session) {
            if (session == null) {
                return;
            }
            _providers.ForEach(x => x.TrackSessionReview(session));
        }

        public void TrackSessionStart(Session session) {
            if (session == null) {
                return;
            }
            _providers.ForEach(x => x.TrackSessionStart(session));
        }

        public void TrackSessionCleanup(string sessionId, bool isLongStale, bool isShortStale, bool isEndTimeStale) {
            _providers.ForEach(x => x.TrackSessionCleanup(sessionId, isLongStale, isShortStale, isEndTimeStale));
        }


        public void TrackMoveAthlete() {
            _providers.ForEach(x => x.TrackMoveAthlete());
        }

        public void TrackMoveSession() {
            _providers.ForEach(x => x.TrackMoveSession());
        }
    }
}
