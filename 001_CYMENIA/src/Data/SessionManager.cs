using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Exceptions;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;

namespace CYMENIA.Data
{
    /// <summary>
    /// Holds the session being recorded (the current session), creates, loads, saves, copies and
    /// deletes sessions through the session data access provider, and writes everything the
    /// devices, the protocol processors and the user record into a session's model. One
    /// semaphore guards every read and write of session data, so sampling never runs while a
    /// session is being serialized.
    /// </summary>
    public sealed class SessionManager : BaseInitializable
    {
        public const string DEFAULT_NAME_PREFIX = "Recording #";

        public SessionManager(AthleteProfileManager athleteProfileManager, ISessionDataAccessProvider dataProvider,
            IEntityAccessProvider entityAccess, IDataSyncManager syncManager)
        {
            _athleteManager = athleteProfileManager;
            _dataAccess = dataProvider;
            _entityAccess = entityAccess;
            _syncManager = syncManager;
        }

        protected override async Task OnInitializeAsync()
        {
            if (_dataAccess is IInitializable initializable)
                await initializable.InitializeAsync();
            await _syncManager.InitializeAsync();
        }

        public event EventHandler<SessionChangedEventArgs> SessionChanged;

        /// <summary>
        /// Setting another session raises SessionChanged with the new and the old session.
        /// </summary>
        public Session CurrentSession
        {
            get => _currentSession;
            set
            {
                if (object.ReferenceEquals(_currentSession, value))
                    return;

                SetCurrent(value);
            }
        }

        public bool HasCurrentSession => CurrentSession != null;

        /// <summary>
        /// Makes the session current and always raises SessionChanged, so UpdateCurrent() with no
        /// session also tells listeners to refresh.
        /// </summary>
        public Task UpdateCurrent(Session session = null)
        {
            SetCurrent(session);
            return Task.CompletedTask;
        }

        #region Create, load, save, delete

        /// <summary>
        /// A new session for the athlete with its own copy of the protocol plan, made current but
        /// not started and not yet stored.
        /// </summary>
        public async Task<Session> CreateNewSessionAsync(Athlete athlete, IProtocolPlan protocol)
        {
            var id = Guid.NewGuid().ToString();
            var plan = protocol == null ? null : new DefaultProtocolPlan(protocol);
            var meta = new SessionMeta(athlete.OrganizationIdentifier, SessionAthlete.CreateFrom(athlete), id, plan, SystemMeta.Create());
            var data = new SessionData(athlete.OrganizationIdentifier, athlete.Identification, id);
            // Both parts count as changed, so the first save writes them.
            meta.MarkModified("Create");
            data.MarkModified("Create");

            var session = new Session(this, new SessionModel(meta, data));
            await session.InitializeAsync();

            await UpdateCurrent(session);
            return session;
        }

        /// <summary>
        /// The athlete's recorded sessions that are not deleted.
        /// </summary>
        public async Task<IEnumerable<SessionRecord>> LoadAllMetaAsync(Athlete athlete)
        {
            if (athlete == null)
                return Enumerable.Empty<SessionRecord>();

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.LoadAllAsync(athlete);
            }
            finally
            {
                _sync.Release();
            }
        }

        public async Task<Session> LoadAsync(Athlete athlete, SessionRecord record)
        {
            return await LoadAsync(athlete, record?.Identification);
        }

        /// <summary>
        /// The current session itself when the id is its own; null (logged) when loading fails.
        /// </summary>
        public async Task<Session> LoadAsync(Athlete athlete, string sessionIdentification)
        {
            if (athlete == null || string.IsNullOrEmpty(sessionIdentification))
                return null;

            var current = CurrentSession;
            if (current != null && current.Identification == sessionIdentification)
                return current;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _dataAccess.LoadAsync(this, athlete, sessionIdentification);
            }
            catch (Exception e)
            {
                Log.Error("failed to load session " + sessionIdentification + ": " + e.Message, e);
                return null;
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// Loads the current session again from the store, dropping unsaved changes, and makes
        /// the loaded one current.
        /// </summary>
        public async Task ReloadCurrentAsync()
        {
            var current = CurrentSession;
            if (current == null)
                return;

            var athlete = GetAthleteFor(current);
            if (athlete == null)
                return;

            Session reloaded;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                reloaded = await _dataAccess.LoadAsync(this, athlete, current.Identification);
            }
            finally
            {
                _sync.Release();
            }

            await UpdateCurrent(reloaded);
        }

        /// <summary>
        /// Writes the changed parts (only the meta with metaOnly) and syncs in the background.
        /// Throws EntityAccessException when the user may not update the session.
        /// </summary>
        public async Task<bool> SaveAsync(Session session, bool metaOnly = false)
        {
            if (session == null)
                return false;

            if (!await _entityAccess.CanUpdateAsync(session.Meta))
                throw new EntityAccessException(EntityAccess.Update);

            bool result;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                result = await _dataAccess.SaveAsync(session, metaOnly);
            }
            finally
            {
                _sync.Release();
            }

            if (session.IsComplete)
                await UpdateInProgressAsync(session);

            PerformSyncInBackground();
            return result;
        }

        /// <summary>
        /// The periodic save of the recording session: everything is written, the session is
        /// remembered as its athlete's in-progress session until it is complete, and the changes
        /// go to the cloud in the background. Failures are only logged.
        /// </summary>
        public async Task SaveInProgressSessionAsync(Session session)
        {
            if (session == null)
                return;

            try
            {
                await _sync.WaitAsync().ConfigureAwait(false);
                try
                {
                    await _dataAccess.SaveAsync(session, false);
                }
                finally
                {
                    _sync.Release();
                }

                await UpdateInProgressAsync(session);
                PerformSyncInBackground();
            }
            catch (Exception e)
            {
                Log.Error("failed to save in-progress session: " + e.Message, e);
            }
        }

        /// <summary>
        /// The athlete's session left in progress (e.g. when the app was killed while recording), paused,
        /// or null when there is none or it has since been completed or deleted.
        /// </summary>
        public async Task<Session> RestoreInProgressSessionAsync(Athlete athlete)
        {
            var config = ConfigurationManager.Current;
            if (athlete == null || config == null)
                return null;

            string id;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                config.InProgressSessionIdentifiers.TryGetValue(athlete.Identification, out id);
            }
            finally
            {
                _sync.Release();
            }

            if (string.IsNullOrEmpty(id))
                return null;

            var session = await LoadAsync(athlete, id);
            if (session != null && !session.IsComplete && !session.Meta.Deleted)
            {
                // No device is bound to a session left recording by an earlier run: it comes back paused, to be continued.
                if (session != CurrentSession)
                    await session.PauseRecordingAsync();
                return session;
            }

            await ForgetInProgressAsync(athlete.Identification, id);
            return null;
        }

        /// <summary>
        /// Soft-deletes the session (EntityAccessException without the delete right); a deleted
        /// current session stops being current.
        /// </summary>
        public async Task DeleteAsync(Session session)
        {
            if (session == null)
                return;

            if (!await _entityAccess.CanDeleteAsync(session.Meta))
                throw new EntityAccessException(EntityAccess.Delete);

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dataAccess.DeleteAsync(session);
            }
            finally
            {
                _sync.Release();
            }

            await ForgetInProgressAsync(session.Meta.AthleteForSession.Identification, session.Identification);
            if (CurrentSession != null && CurrentSession.Identification == session.Identification)
                await UpdateCurrent(null);

            PerformSyncInBackground();
        }

        public async Task DeleteAsync(SessionModel model)
        {
            if (model == null)
                return;

            var current = CurrentSession;
            await DeleteAsync(current != null && object.ReferenceEquals(current.Model, model) ? current : new Session(this, model));
        }

        /// <summary>
        /// Restores the athlete's most recently deleted session; false when there is none.
        /// </summary>
        public async Task<bool> UndoDeleteAsync(Athlete athlete)
        {
            if (athlete == null)
                return false;

            bool result;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                result = await _dataAccess.UndoDeleteAsync(athlete);
            }
            finally
            {
                _sync.Release();
            }

            if (result)
                PerformSyncInBackground();

            return result;
        }

        /// <summary>
        /// Stores a copy of the session for the target athlete (in the athlete's organization)
        /// under a new id and the given name; the copy keeps the recorded data, times, state,
        /// plan and devices, and the body values of the source session. Null (logged) when it
        /// fails.
        /// </summary>
        public async Task<Session> CopyAsync(SessionModel model, Athlete targetAthlete, string name)
        {
            try
            {
                var id = Guid.NewGuid().ToString();
                var meta = new SessionMeta(targetAthlete.OrganizationIdentifier, SessionAthlete.CreateFrom(targetAthlete), id, null, SystemMeta.Create());
                meta.CopyValuesFrom(model.Meta);
                meta.Name = name;
                var data = new SessionData(targetAthlete.OrganizationIdentifier, targetAthlete.Identification, id);
                data.CopyValuesFrom(model.Data);

                var session = new Session(this, new SessionModel(meta, data));
                await session.InitializeAsync();

                await _sync.WaitAsync().ConfigureAwait(false);
                try
                {
                    await _dataAccess.SaveAsync(session, false);
                }
                finally
                {
                    _sync.Release();
                }

                PerformSyncInBackground();
                return session;
            }
            catch (Exception e)
            {
                Log.Error("failed to copy session: " + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// "Recording #N", N being one more than the athlete's other recorded sessions, raised
        /// past any name already taken.
        /// </summary>
        public async Task<string> GetDefaultSessionNameAsync(Athlete athlete)
        {
            var currentId = CurrentSession?.Identification;
            var others = (await LoadAllMetaAsync(athlete)).Where(x => x.Identification != currentId).ToList();
            var names = new HashSet<string>(others.Select(x => x.Name ?? string.Empty));

            var number = others.Count + 1;
            while (names.Contains(DEFAULT_NAME_PREFIX + number))
                number++;

            return DEFAULT_NAME_PREFIX + number;
        }

        #endregion

        #region Sync

        /// <summary>
        /// download: fetch now, so the sync skips its interval and connectivity checks (a
        /// refresh). upload: the caller syncs on its way to something else (logout, copy,
        /// migration), so a failure is logged and gives false instead of being thrown. Without
        /// upload a failure such as CloudLoginRequiredException is thrown for the caller to
        /// handle. True when the sync ran or had nothing to do; cancelling stops the wait, not the
        /// sync.
        /// </summary>
        public async Task<bool> PerformSyncAsync(CancellationToken? cancelToken = null, bool download = false, bool upload = false)
        {
            try
            {
                var sync = _syncManager.PerformAsync(force: download, silent: false);
                await (cancelToken.HasValue ? sync.WaitAsync(cancelToken.Value) : sync);
                return true;
            }
            catch (Exception e) when (upload && !(e is OperationCanceledException))
            {
                Log.Warning("session data sync failed: " + e.Message);
                return false;
            }
        }

        public void PerformSyncInBackground()
        {
            _syncManager.PerformSyncInBackground();
        }

        #endregion

        #region Sampling

        /// <summary>
        /// One value at the given session time; ignored unless the session is recording. The
        /// device (null for protocol values) is noted on the value's series.
        /// </summary>
        public async Task SampleDataAsync(Session session, IDevice device, MeasurementValue measurement, TimeSpan time)
        {
            if (session == null || !session.IsRecording)
                return;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                session.Data.SampleData(device?.Information?.ValueHash, time, measurement);
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// A batch of values at the batch's time; ignored unless the session is recording.
        /// </summary>
        public async Task SampleDataAsync(Session session, IDevice device, MeasurementValueBatch batch)
        {
            if (session == null || !session.IsRecording || batch == null || batch.IsEmpty)
                return;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                session.Data.SampleData(device?.Information?.ValueHash, batch);
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// Records the protocol step the state is in. Step changes also happen while paused (a
        /// skip), so this is not limited to recording. A zero time stands for the moment the
        /// step was entered (its start plus the time already spent in it), which is what undoing
        /// a skip reads back.
        /// </summary>
        public async Task SampleProtocolData(Session session, ProtocolStateData state, TimeSpan time)
        {
            if (session == null || state == null || !state.HasCurrentPhase)
                return;

            if (time == default(TimeSpan))
                time = state.CurrentStepStartTime + state.CurrentStepElapsedTime;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                session.Data.SampleProtocolData(state.CurrentPhaseId, state.CurrentPhaseType, time, state.CurrentStepValue,
                    state.CurrentStepCount, state.CurrentStepType, state.CurrentStepDurationTime, state.CurrentStepInclineValue);
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// A log item at the session's elapsed time.
        /// </summary>
        public async Task SampleLogAsync(Session session, MeasurementRecordType type, double value = 0, string detail = "")
        {
            if (session == null)
                return;

            await SampleLogAsync(session, session.ElapsedTime, type, value, detail);
        }

        /// <summary>
        /// A log item (e.g. a session mark) at the given session time.
        /// </summary>
        public async Task SampleLogAsync(Session session, TimeSpan time, MeasurementRecordType type, double value, string label)
        {
            if (session == null)
                return;

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                session.Data.SampleLog(new SessionLogItem(time, type, value, label));
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// Logs a device error at the session's elapsed time, under the error's device name or
        /// else the device's.
        /// </summary>
        public async Task SampleDeviceErrorAsync(Session session, IDevice device, DeviceError error)
        {
            if (session == null || error == null)
                return;

            var deviceName = string.IsNullOrEmpty(error.DeviceName) ? device?.DisplayName : error.DeviceName;
            var sample = new DeviceError(error.ErrorCode, deviceName, error.TimeStamp, session.ElapsedTime, error.Count);

            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                session.Data.SampleError(sample);
            }
            finally
            {
                _sync.Release();
            }
        }

        #endregion

        private void SetCurrent(Session session)
        {
            var old = _currentSession;
            _currentSession = session;
            SessionChanged?.Invoke(this, new SessionChangedEventArgs(session, old));
        }

        /// <summary>
        /// The session's own athlete when it was found, else the current athlete.
        /// </summary>
        private Athlete GetAthleteFor(Session session)
        {
            var athlete = session.AthleteForSession;
            if (athlete == null || athlete.Identification == Athlete.INVALID_IDENTIFICATION)
                athlete = _athleteManager.Current;
            return athlete;
        }

        /// <summary>
        /// Remembers an unfinished session as its athlete's in-progress session and forgets it
        /// once complete or deleted.
        /// </summary>
        private async Task UpdateInProgressAsync(Session session)
        {
            var athleteId = session.Meta.AthleteForSession.Identification;
            if (session.IsComplete || session.Meta.Deleted)
            {
                await ForgetInProgressAsync(athleteId, session.Identification);
                return;
            }

            var config = ConfigurationManager.Current;
            if (config == null || string.IsNullOrEmpty(athleteId))
                return;

            bool changed;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                changed = !config.InProgressSessionIdentifiers.TryGetValue(athleteId, out var id) || id != session.Identification;
                config.InProgressSessionIdentifiers[athleteId] = session.Identification;
            }
            finally
            {
                _sync.Release();
            }

            if (changed)
                await ConfigurationManager.SaveAsync();
        }

        private async Task ForgetInProgressAsync(string athleteId, string sessionId)
        {
            var config = ConfigurationManager.Current;
            if (config == null || string.IsNullOrEmpty(athleteId))
                return;

            bool changed = false;
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                if (config.InProgressSessionIdentifiers.TryGetValue(athleteId, out var id) && id == sessionId)
                    changed = config.InProgressSessionIdentifiers.Remove(athleteId);
            }
            finally
            {
                _sync.Release();
            }

            if (changed)
                await ConfigurationManager.SaveAsync();
        }


        private readonly AthleteProfileManager _athleteManager = null;
        private readonly ISessionDataAccessProvider _dataAccess = null;
        private readonly IEntityAccessProvider _entityAccess = null;
        private readonly IDataSyncManager _syncManager = null;

        private Session _currentSession = null;
        private SemaphoreSlim _sync = new SemaphoreSlim(1, 1);
    }
}
