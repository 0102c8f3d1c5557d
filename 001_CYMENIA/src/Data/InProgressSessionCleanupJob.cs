/*
 * Decides per stale in-progress session of the current athlete whether to delete it, complete it
 * or leave it. IsRequiredAsync and Perform both load the athlete's session metadata and look only
 * at records not yet Complete; Perform hands each one to ProcessSessionAsync in turn.
 * OnInitializeAsync must run first, since both methods return early while the session manager is
 * unset.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.Data
{
    /// <summary>
    /// Finishes sessions left in progress (the app stopped while recording) once they are stale:
    /// a session that recorded less than a minute is deleted, a longer one is completed and saved.
    /// The current session and the athlete's resumable session of the last day are left alone.
    /// </summary>
    public class InProgressSessionCleanupJob : DataMigration
    {
        /// <summary>
        /// A session started more than a day ago counts as stale even when it is the athlete's
        /// resumable session.
        /// </summary>
        private static readonly TimeSpan LongStaleAge = TimeSpan.FromDays(1);
        /// <summary>
        /// A session whose last sample is more than two hours old also counts as stale.
        /// </summary>
        private static readonly TimeSpan EndTimeStaleAge = TimeSpan.FromHours(2);
        /// <summary>
        /// A stale session with less elapsed time than this is deleted rather than completed.
        /// </summary>
        private static readonly TimeSpan ShortSession = TimeSpan.FromMinutes(1);

        private SessionManager _sessionManager;

        public InProgressSessionCleanupJob() : base("Clean Up Sessions")
        {
        }

        protected override Task OnInitializeAsync()
        {
            _sessionManager = DefaultServiceLocator.Get<SessionManager>();
            return NoOp.Task();
        }

        public override async Task<bool> IsRequiredAsync()
        {
            var athlete = DefaultServiceLocator.Get<AthleteProfileManager>()?.Current;
            // Without an athlete or an initialized session manager there is nothing to clean.
            if (athlete == null || _sessionManager == null)
                return false;
            var records = await _sessionManager.LoadAllMetaAsync(athlete);
            return records.Any(x => x.State != SessionState.Complete);
        }

        public override async Task<bool> Perform(IDataMigrationProgress progress)
        {
            var athlete = DefaultServiceLocator.Get<AthleteProfileManager>()?.Current;
            // Returning true lets the migration count as done even though nothing ran.
            if (athlete == null || _sessionManager == null)
                return true;
            // The filtered list is fixed before the loop, so progress reports a stable total: step
            // i+1 of records.Count.
            var records = (await _sessionManager.LoadAllMetaAsync(athlete)).Where(x => x.State != SessionState.Complete).ToList();
            for (int i = 0; i < records.Count; i++)
            {
                progress?.OnProgress("Clean Up Sessions", i + 1, records.Count);
                await ProcessSessionAsync(athlete, records[i]);
            }
            return true;
        }

        /// <summary>
        /// True when the session was completed or deleted.
        /// </summary>
        public async Task<bool> ProcessSessionAsync(Athlete athlete, SessionRecord item)
        {
            if (athlete == null || item == null || item.State == SessionState.Complete || _sessionManager == null)
                return false;

            var current = _sessionManager.CurrentSession;
            if (current != null && current.IdentificationEquals(item))
                return false;

            try
            {
                var now = DateTime.UtcNow;
                // For example, a session started 30 hours ago gives 30 h > 24 h, so it is long
                // stale.
                var isLongStale = now - item.StartTime.ToUniversalTime() > LongStaleAge;
                var resumable = ConfigurationManager.Current != null
                    && ConfigurationManager.Current.InProgressSessionIdentifiers.TryGetValue(athlete.Identification, out var id)
                    && id == item.Identification;
                // The resumable session is kept for up to a day.
                if (resumable && !isLongStale)
                    return false;

                var session = await _sessionManager.LoadAsync(athlete, item.Identification);
                if (session == null || session.IsComplete)
                    return false;

                // The last sample time is the stored end time, or else start plus elapsed time.
                // For example, start 10:00 UTC and 45 min elapsed give 10:45; at 13:00 that is 2 h
                // 15 min, which is over the two-hour limit.
                var lastSample = (session.Meta.EndTime ?? item.StartTime.ToUniversalTime() + session.ElapsedTime).ToUniversalTime();
                var isEndTimeStale = now - lastSample > EndTimeStaleAge;
                var isShortStale = session.ElapsedTime < ShortSession;
                // Short sessions are only deleted once they are also stale by one of these two
                // tests.
                if (!isLongStale && !isEndTimeStale)
                    return false;

                DefaultServiceLocator.Get<Analytics.IAnalytics>()?.TrackSessionCleanup(item.Identification, isLongStale, isShortStale, isEndTimeStale);
                if (isShortStale)
                {
                    await _sessionManager.DeleteAsync(session);
                }
                else
                {
                    // Completing comes first so that the saved session is stored as complete.
                    await session.CompleteSessionAsync();
                    await _sessionManager.SaveAsync(session);
                }
                return true;
            }
            catch (Exception e)
            {
                // A failing record is logged and reported as not processed, and Perform goes on to
                // the next one.
                Log.Error("in-progress session cleanup failed: " + e.Message, e);
                return false;
            }
        }
    }
}
