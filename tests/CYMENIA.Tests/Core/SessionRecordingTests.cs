/*
 * Drives one session through the whole recording life cycle on a started core with a simulated
 * heart-rate device. After each state change it compares the in-memory session with the stored
 * copy. It then checks that a session left recording survives a restart of the core on the same
 * root folder, and that deleted sessions come back one at a time through undo. TickAsync stands in
 * for the page timer that advances elapsed time, and RecordAsync builds a short completed session
 * for the delete test. Each test ends by requiring the core's error list to be empty.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.IO.Devices.Devices.Simulated;
using Xunit;

namespace CYMENIA.Tests.Core
{
    /// <summary>
    /// The session rules recording rests on: the state changes start, pause, continue and
    /// complete, what the store holds after each, the in-progress session across a restart, and
    /// delete with undo.
    /// </summary>
    [Collection("Core")]
    public class SessionRecordingTests
    {
        /// <summary>
        /// These log types mark state changes. The first test filters the loaded log to them, so
        /// other log entries cannot disturb the order it checks.
        /// </summary>
        private static readonly MeasurementRecordType[] StateLogTypes =
        {
            MeasurementRecordType.SessionRecording, MeasurementRecordType.SessionPause,
            MeasurementRecordType.SessionComplete, MeasurementRecordType.SessionMark,
        };

        /// <summary>
        /// The record page's elapsed timer: UpdateElapsed every 100 ms for the given time, and on
        /// until the condition holds (10 s at most).
        /// </summary>
        private static async Task TickAsync(Session session, TimeSpan duration, Func<bool> until = null)
        {
            var started = Stopwatch.StartNew();
            // The loop always runs until the duration has passed. After that it goes on only while
            // a condition is given, is still false, and less than 10 s have passed since the
            // start. Example: with a 1.5 s duration and a condition that turns true at 2.1 s,
            // there are about 21 ticks. If the condition never turns true, the loop stops near 10
            // s and the caller's own assert reports it.
            while (started.Elapsed < duration || (until != null && !until() && started.Elapsed < TimeSpan.FromSeconds(10)))
            {
                // The delay comes before the update, so the first UpdateElapsed runs about 100 ms
                // in.
                await Task.Delay(100);
                session.UpdateElapsed();
            }
        }

        [Fact]
        public async Task RecordingStartsPausesContinuesCompletesAndTheStoreFollowsEachStep()
        {
            // StartAsync is called without a root here. The restart test passes a root to reopen
            // the same files.
            await using var core = await CoreServices.StartAsync();
            var athlete = core.Athletes.Current;
            Assert.NotNull(athlete);
            Assert.Equal(core.Organizations.Current.Identification, athlete.OrganizationIdentifier);
            // The device is connected before the session exists. The stored meta after start must
            // list exactly this one device.
            var device = await core.ConnectSimulatedAsync<SimulatedHeartRateDevice>();

            // The new session becomes current and stays Ready, with no start time, until recording
            // starts.
            var session = await core.Sessions.CreateNewSessionAsync(athlete, null);
            Assert.Same(session, core.Sessions.CurrentSession);
            Assert.Equal(SessionState.Ready, session.State);
            Assert.Null(session.Meta.StartTime);
            session.Name = "Morning ride";
            session.Notes = "easy spin";
            // Each edit names its field among those changed since the last sync.
            Assert.Contains("Name", session.Meta.ModifiedSinceLastSyncFields.Values);
            Assert.Contains("Notes", session.Meta.ModifiedSinceLastSyncFields.Values);

            // Start: Recording, with the start time, saved at once.
            var beforeStart = DateTime.UtcNow;
            // beforeStart is read before this call, so the start time can be bounded from both
            // sides.
            Assert.True(await session.StartRecordingAsync());
            Assert.Equal(SessionState.Recording, session.State);
            var start = session.Meta.StartTime.Value;
            Assert.InRange(start, beforeStart, DateTime.UtcNow);
            // The stored copy is polled until its state matches, and only then are its fields
            // compared.
            var stored = await core.WaitForStoredAsync(athlete, session.Identification, s => s.State == SessionState.Recording);
            Assert.Equal(SessionState.Recording, stored.State);
            Assert.Equal(start, stored.Meta.StartTime);
            Assert.Null(stored.Meta.EndTime);
            Assert.Equal("Morning ride", stored.Name);
            Assert.Single(stored.Meta.Devices);

            // Recording: time runs, the device's values and a session mark are taken.
            var heartRate = session.Data.GetMeasurementsData(MeasurementType.HeartRate);
            // This ticks at least 1.5 s, and longer until the device has delivered a heart-rate
            // value. The 1.3 s bound below leaves room for timer lag.
            await TickAsync(session, TimeSpan.FromSeconds(1.5), () => heartRate.Count > 0);
            // The mark is logged while recording, so it must sit between the first
            // SessionRecording and SessionPause in the order checked at the end.
            await core.Sessions.SampleLogAsync(session, MeasurementRecordType.SessionMark, 1, "lap");
            Assert.NotEmpty(heartRate);
            Assert.True(session.ElapsedTime >= TimeSpan.FromSeconds(1.3), session.ElapsedTime.ToString());

            // Pause: Paused and saved with the elapsed time; time stands still and no value is taken.
            Assert.True(await session.PauseRecordingAsync());
            Assert.Equal(SessionState.Paused, session.State);
            var pausedAt = session.ElapsedTime;
            // This waits until the stored copy has both the Paused state and the exact elapsed
            // time read right after the pause.
            stored = await core.WaitForStoredAsync(athlete, session.Identification, s => s.State == SessionState.Paused && s.ElapsedTime == pausedAt);
            Assert.Equal(SessionState.Paused, stored.State);
            Assert.Equal(pausedAt, stored.ElapsedTime);
            Assert.Equal(start, stored.Meta.StartTime);
            // A short tick lets any sample already on its way land before the count is taken. The
            // next 1.3 s of ticks must then move neither the elapsed time nor the count.
            await TickAsync(session, TimeSpan.FromSeconds(0.2));
            var samplesAtPause = heartRate.Count;
            await TickAsync(session, TimeSpan.FromSeconds(1.3));
            // This value is fed straight in during the pause, stamped 1 s past the paused time. It
            // must not be taken: the count stays the same, and 222 is absent from the loaded data.
            await core.Sessions.SampleDataAsync(session, device, new MeasurementValue(MeasurementChannel.Default, MeasurementType.HeartRate, 222), pausedAt + TimeSpan.FromSeconds(1));
            Assert.Equal(pausedAt, session.ElapsedTime);
            Assert.Equal(samplesAtPause, heartRate.Count);

            // Continue: Recording again from the paused time; the start time stays.
            var sinceContinue = Stopwatch.StartNew();
            Assert.True(await session.ContinueRecordingAsync());
            Assert.Equal(SessionState.Recording, session.State);
            stored = await core.WaitForStoredAsync(athlete, session.Identification, s => s.State == SessionState.Recording);
            Assert.Equal(SessionState.Recording, stored.State);
            Assert.Equal(start, stored.Meta.StartTime);
            await TickAsync(session, TimeSpan.FromSeconds(1.5), () => heartRate.Count > samplesAtPause);
            // The time gained since continuing must be at least 1.3 s and at most the wall time
            // measured from just before ContinueRecordingAsync. This shows elapsed time resumes
            // from pausedAt.
            Assert.InRange(session.ElapsedTime - pausedAt, TimeSpan.FromSeconds(1.3), sinceContinue.Elapsed);
            Assert.True(heartRate.Count > samplesAtPause);

            // Complete as the finish page does: complete, save, close.
            await session.CompleteSessionAsync();
            Assert.Equal(SessionState.Complete, session.State);
            var end = session.Meta.EndTime.Value;
            Assert.True(end > start);
            // Completing sets the end time, and SaveAsync then writes the complete session.
            Assert.True(await session.SaveAsync());
            // Elapsed time and samples are captured before the session is closed, so the reloaded
            // copy can be compared with them.
            var elapsed = session.ElapsedTime;
            var samples = heartRate.ToList();
            // After the session is closed, further ticks must leave the elapsed time of a complete
            // session unchanged.
            await core.Sessions.UpdateCurrent(null);
            await TickAsync(session, TimeSpan.FromSeconds(0.3));
            Assert.Equal(elapsed, session.ElapsedTime);

            // Reload: the feed lists it and it loads complete, with its meta and what was taken while recording.
            var record = Assert.Single(await core.Sessions.LoadAllMetaAsync(athlete));
            Assert.Equal(session.Identification, record.Identification);
            // This loads a separate object from the store, so equal fields prove they survived
            // storage.
            var loaded = await core.Sessions.LoadAsync(athlete, record);
            Assert.NotSame(session, loaded);
            Assert.Equal(SessionState.Complete, loaded.State);
            Assert.Equal("Morning ride", loaded.Name);
            Assert.Equal("easy spin", loaded.Notes);
            Assert.Equal(start, loaded.Meta.StartTime);
            Assert.Equal(end, loaded.Meta.EndTime);
            Assert.Equal(elapsed, loaded.ElapsedTime);
            Assert.Equal(athlete.Identification, loaded.AthleteForSession.Identification);
            Assert.Equal(samples, loaded.Data.GetMeasurementsData(MeasurementType.HeartRate).ToList());
            Assert.DoesNotContain(samples, p => p.Value == 222);
            // The expected order is start, mark, pause, continue (a second SessionRecording),
            // complete.
            Assert.Equal(new[] {
                    MeasurementRecordType.SessionRecording, MeasurementRecordType.SessionMark, MeasurementRecordType.SessionPause,
                    MeasurementRecordType.SessionRecording, MeasurementRecordType.SessionComplete },
                loaded.Data.LogData.Select(x => x.Type).Where(StateLogTypes.Contains));
            // A complete session is not offered as in progress.
            Assert.Null(await core.Sessions.RestoreInProgressSessionAsync(athlete));
            Assert.Empty(core.Errors);
        }

        [Fact]
        public async Task SessionLeftRecordingIsRestoredAfterARestartUntilItIsComplete()
        {
            string root;
            string id;
            DateTime? start;
            // The first core is disposed with keepFiles: true, so its files stay under root for
            // the next start.
            await using (var first = await CoreServices.StartAsync())
            {
                root = first.Root;
                var athlete = first.Athletes.Current;
                await first.ConnectSimulatedAsync<SimulatedHeartRateDevice>();
                var session = await first.Sessions.CreateNewSessionAsync(athlete, null);
                Assert.True(await session.StartRecordingAsync());
                id = session.Identification;
                start = session.Meta.StartTime;
                Assert.Equal(SessionState.Recording, (await first.WaitForStoredAsync(athlete, id, s => s.State == SessionState.Recording)).State);
                // Within the same run, restore returns the very same session object.
                // WaitUntilAsync retries until that holds.
                Assert.True(await CoreServices.WaitUntilAsync(async () => await first.Sessions.RestoreInProgressSessionAsync(athlete) == session));
                Assert.Empty(first.Errors);
                await first.DisposeAsync(keepFiles: true);
            }

            // The second start uses the same root, and no session is current yet.
            await using (var second = await CoreServices.StartAsync(root))
            {
                var athlete = second.Athletes.Current;
                Assert.NotNull(athlete);
                Assert.False(second.Sessions.HasCurrentSession);
                var restored = await second.Sessions.RestoreInProgressSessionAsync(athlete);
                Assert.NotNull(restored);
                Assert.Equal(id, restored.Identification);
                // A session that was recording when the core stopped comes back Paused, keeping
                // its id and start time.
                Assert.Equal(SessionState.Paused, restored.State);
                Assert.Equal(start, restored.Meta.StartTime);

                // As the record page does: make it current, then the user finishes it.
                await second.Sessions.UpdateCurrent(restored);
                await restored.CompleteSessionAsync();
                Assert.True(await restored.SaveAsync());
                // Once the session is saved as complete, it is no longer returned as in progress.
                Assert.Null(await second.Sessions.RestoreInProgressSessionAsync(athlete));
                Assert.Empty(second.Errors);
                await second.DisposeAsync(keepFiles: true);
            }

            // A third start proves the Complete state was persisted, not only held in memory.
            await using (var third = await CoreServices.StartAsync(root))
            {
                var athlete = third.Athletes.Current;
                Assert.Null(await third.Sessions.RestoreInProgressSessionAsync(athlete));
                var loaded = await third.Sessions.LoadAsync(athlete, id);
                Assert.Equal(SessionState.Complete, loaded.State);
                Assert.Equal(start, loaded.Meta.StartTime);
                Assert.Empty(third.Errors);
            }
        }

        [Fact]
        public async Task DeletedSessionsComeBackWithUndoLastDeletedFirst()
        {
            await using var core = await CoreServices.StartAsync();
            var athlete = core.Athletes.Current;
            await core.ConnectSimulatedAsync<SimulatedHeartRateDevice>();
            var first = await RecordAsync(core, athlete, "first");
            var second = await RecordAsync(core, athlete, "second");
            Assert.Equal(2, (await core.Sessions.LoadAllMetaAsync(athlete)).Count());

            // The second session is deleted first, so the first undo must restore the first
            // session: the last deleted comes back first.
            await core.Sessions.DeleteAsync(second);
            await core.Sessions.DeleteAsync(first);
            Assert.Empty(await core.Sessions.LoadAllMetaAsync(athlete));

            Assert.True(await core.Sessions.UndoDeleteAsync(athlete));
            var record = Assert.Single(await core.Sessions.LoadAllMetaAsync(athlete));
            Assert.Equal(first.Identification, record.Identification);
            var restored = await core.Sessions.LoadAsync(athlete, record);
            Assert.Equal(SessionState.Complete, restored.State);
            Assert.Equal("first", restored.Name);
            Assert.Contains(restored.Data.LogData, x => x.Type == MeasurementRecordType.SessionComplete);

            Assert.True(await core.Sessions.UndoDeleteAsync(athlete));
            Assert.Equal(new[] { "first", "second" }, (await core.Sessions.LoadAllMetaAsync(athlete)).Select(x => x.Name).OrderBy(x => x));
            // Both deletes are undone, so undo has nothing left and returns false.
            Assert.False(await core.Sessions.UndoDeleteAsync(athlete));
            Assert.Empty(core.Errors);
        }

        /// <summary>
        /// Creates and names a session, records for about 0.3 s, completes and saves it, then
        /// clears the current session as the finish page does.
        /// </summary>
        private static async Task<Session> RecordAsync(CoreServices core, Athlete athlete, string name)
        {
            var session = await core.Sessions.CreateNewSessionAsync(athlete, null);
            session.Name = name;
            Assert.True(await session.StartRecordingAsync());
            await TickAsync(session, TimeSpan.FromSeconds(0.3));
            await session.CompleteSessionAsync();
            Assert.True(await session.SaveAsync());
            await core.Sessions.UpdateCurrent(null);
            return session;
        }
    }
}
