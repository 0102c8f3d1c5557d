/*
 * Tracks one recording session over its model. It drives the Ready, Recording, Paused and Complete
 * states, adds up elapsed time, binds connected devices and keeps the protocol plan advancing.
 * Start, pause and complete are serialized on one semaphore, and each state change runs
 * OnStateChanged, which binds or unbinds devices, stamps start or end time, forces an in-progress
 * save and raises StateChanged. UpdateElapsed is the periodic tick: while recording it adds
 * wall-clock time, moves the live protocol processor to the elapsed time and a second processor
 * two minutes ahead on a copied state, auto-pauses on limits and throttles saves. Device
 * connection events move bindings to reconnected devices and run a scanner that looks for
 * disconnected ones, and most actions leave a log sample through the SessionManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Threading;
using CYMENIA.Util;
using System.ComponentModel;
using CYMENIA.BaseTypes;
using CYMENIA.Data.Model;
using CYMENIA.Common;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data.Protocols;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.Core.Message;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Message;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;

namespace CYMENIA.Data
{
    /// <summary>
    /// Most properties read and write straight through Model.Meta and Model.Data; the class itself
    /// keeps only timing baselines, the bound device list, the scanner, the two protocol processors
    /// and the resolved athlete and organization.
    /// </summary>
    public class Session : BaseObservableObject
    {
        /// <summary>
        /// Raised at the end of OnStateChanged, after devices were bound or unbound and the save
        /// was queued, and only when the state value actually changed.
        /// </summary>
        public event EventHandler<SessionStateChangedEventArgs> StateChanged;
        public event EventHandler ProtocolStepChanged;
        public event EventHandler ElapsedTimeChanged;
        /// <summary>
        /// Raised only by SetAthleteWeightAsync, after AthleteForSession has been refreshed; a
        /// height change raises nothing.
        /// </summary>
        public event EventHandler AthleteWeightChanged;

        /// <summary>
        /// Serializes StartRecordingAsync, PauseRecordingAsync and CompleteSessionAsync so two
        /// state transitions never interleave across their awaits.
        /// </summary>
        readonly SemaphoreSlim _sessionSync;
        /// <summary>
        /// Devices bound to this session; it may hold disconnected entries that the scanner tries
        /// to recover and that GetBoundDevices filters out.
        /// </summary>
        readonly List<IDevice> _devices = null;
        /// <summary>
        /// Guards both protocol processors, so timed updates and user-driven skips never run
        /// against them at the same time.
        /// </summary>
        readonly SemaphoreSlim _protocolSync;
        readonly ProtocolProcessor _protocolProcessor;
        /// <summary>
        /// Runs the same plan on a copied state ahead of real time to fill the future-intensity
        /// series; it is resynchronized from the live state after every manual skip.
        /// </summary>
        readonly ProtocolProcessor _protocolFutureProcessor;
        readonly ProtocolStateData _futureProtocolState;
        /// <summary>
        /// Baseline for UpdateElapsed deltas; reset on entering Recording so time spent paused is
        /// never added.
        /// </summary>
        DateTime _lastUpdateTime;
        DateTime _lastSaveTime;
        private DeviceScanner _deviceScanner;
        /// <summary>
        /// When the last session scanner stopped; MinValue means no cooldown is pending, so the
        /// next UpdateDeviceScanner call may start scanning at once.
        /// </summary>
        private DateTime _deviceScannerEndTime = DateTime.MinValue;

        public Session(SessionManager sessionManager, SessionModel model)
        {
            Model = model;
            _lastUpdateTime = DateTime.Now;
            _devices = new List<IDevice>();
            _sessionSync = new SemaphoreSlim(1, 1);
            _protocolSync = new SemaphoreSlim(1, 1);
            // The live processor works directly on the model's ProtocolStateData and is the only
            // one whose StepChanged and Completed events are handled.
            _protocolProcessor = new ProtocolProcessor(Meta.ProtocolPlan, ProtocolData, ElapsedTime, false, sessionManager);
            _protocolProcessor.StepChanged += OnProtocolStepChanged;
            _protocolProcessor.Completed += OnProtocolCompleted;
            _futureProtocolState = new ProtocolStateData();
            // With no stored protocol state the future state stays a fresh ProtocolStateData.
            if (ProtocolData != null) {
                ProtocolData.CopyTo(_futureProtocolState);
            }
            _protocolFutureProcessor = new ProtocolProcessor(Meta.ProtocolPlan, _futureProtocolState, ElapsedTime, true, sessionManager);
            // Sync updates arrive through the message bus; the async handler is started without
            // awaiting so the subscriber callback returns at once.
            MessageHelper.Subscribe<SyncEntityUpdateEvent>(this, (sender, message) => {
                ThreadHelper.Forget(OnSyncEntityUpdate(message));
            });
        }

        /// <summary>
        /// The organization must load first, because the athlete lookup in UpdateAthleteMetaAsync
        /// reads OrganizationForSession.
        /// </summary>
        public async Task InitializeAsync()
        {
            await UpdateOrganizationAsync();
            await UpdateAthleteMetaAsync();
        }

        public SessionState State {
            get { return Meta.State; }
            // Only a real change stores the value and runs OnStateChanged, so setting the same
            // state twice has no side effects.
            internal set {
                var oldState = Meta.State;
                if (oldState != value) {
                    Meta.State = value;
                    OnStateChanged(value, oldState);
                }
            }
        }

        public bool IsComplete { get { return State == SessionState.Complete; } }

        public bool IsRecording { get { return State == SessionState.Recording; } }

        public bool IsPaused { get { return State == SessionState.Paused; } }

        public string Identification {
            get { return Meta.Identification; }
        }

        public SessionMeta Meta {
            get { return Model.Meta; }
        }

        public SessionData Data {
            get { return Model.Data; }
        }

        public SessionModel Model { get; }

        public Athlete AthleteForSession { get; private set; }

        public Organization OrganizationForSession { get; private set; }

        public IProtocolPlan ProtocolPlan { get { return Meta.ProtocolPlan; } }

        public bool HasProtocolPlan { get { return Meta.HasProtocolPlan; } }

        public bool IsModified { get { return Meta.IsModified || Data.IsModified; } }

        /// <summary>
        /// Applies the side effects of a transition, then always forces an in-progress save,
        /// reevaluates the scanner and raises StateChanged; a move to Paused gets only these common
        /// steps.
        /// </summary>
        void OnStateChanged(SessionState newState, SessionState oldState)
        {
            switch (newState)
            {
                case SessionState.Recording: {
                        var deviceCentral = GetDeviceCentral();
                        if (deviceCentral != null) {
                            // If DeviceCentral cannot be resolved, the session enters Recording
                            // without binding any device.
                            BindToDevices(deviceCentral.GetConnectedDevices());
                        }
                        var time = DateTime.Now;
                        // Resetting both baselines keeps paused time out of ElapsedTime and stops
                        // the inactivity check in UpdateElapsed from auto-pausing right after a
                        // resume.
                        _lastUpdateTime = time;
                        Data.LastSampleTime = time;
                        // Only the first transition out of Ready sets the start time;
                        // resuming from Paused keeps it.
                        if (oldState == SessionState.Ready) {
                            Meta.SetStartTime(_lastUpdateTime);
                        }
                        // Clearing the cooldown lets the scanner start immediately if a bound
                        // device is already disconnected.
                        _deviceScannerEndTime = DateTime.MinValue;
                    }
                    break;
                case SessionState.Complete: {
                        if (oldState != SessionState.Complete) {
                            // The end time is stamped in UTC, and only on the first completion.
                            Meta.SetEndTime(DateTime.UtcNow);
                        }
                        // Device details are written into Meta before unbinding, since
                        // UnbindFromDevices empties the list.
                        UpdateDeviceInformation();
                        UnbindFromDevices();
                    }
                    break;
            }
            SaveInProgressSession(true);
            UpdateSession();
            StateChanged?.Invoke(this, new SessionStateChangedEventArgs(this, newState, oldState));
        }

        /// <summary>
        /// False once complete or without a plan; otherwise the live processor decides.
        /// </summary>
        public bool CanProtocolSkipToNext {
            get {
                if (State == SessionState.Complete) { return false; }

                return HasProtocolPlan && _protocolProcessor.CanGotoNext();
            }
        }

        public bool CanProtocolSkipToPrevious {
            get {
                if (State == SessionState.Complete) { return false; }

                return HasProtocolPlan && _protocolProcessor.CanGotoPrevious();
            }
        }

        public TimeSpan ElapsedTime {
            get { return Data.ElapsedTime; }
            private set { Data.ElapsedTime = value; }
        }

        public string Name {
            get { return Meta.Name; }
            set {
                if (Meta.Name != value) {
                    Meta.Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Notes {
            get { return Meta.Notes; }
            set {
                if (Meta.Notes != value) {
                    Meta.Notes = value;
                    RaisePropertyChanged("Notes");
                }
            }
        }

        public DateTime? StartTime {
            // Meta holds the start time; it is converted to local time for display, and null stays
            // null.
            get { return Meta.StartTime != null ? (DateTime?)Meta.StartTime.Value.ToLocalTime() : (DateTime?)null; }
        }

        /// <summary>
        /// Works in whole seconds: step start, step duration and elapsed time are each floored
        /// before the sum. A step starting at 60.7 s lasting 30 s with 75.9 s elapsed gives 60 + 30
        /// - 75 = 15 s; once elapsed passes the step end the result is negative. Without a plan it
        /// is zero.
        /// </summary>
        public TimeSpan RemainingProtocolTime {
            get {
                if (!HasProtocolPlan) { return TimeSpan.Zero; }

                var stepStartSeconds = Math.Floor(ProtocolData.CurrentStepStartTime.TotalSeconds);
                var stepDurationSeconds = Math.Floor(ProtocolData.CurrentStepDurationTime.TotalSeconds);
                var elapsedSeconds = Math.Floor(ElapsedTime.TotalSeconds);

                return TimeSpan.FromSeconds(stepStartSeconds + stepDurationSeconds - elapsedSeconds);
            }
        }

        public ProtocolStateData ProtocolData {
            get { return Data.ProtocolStateData; }
        }

        /// <summary>
        /// Starts every connected device and moves to Recording only if all of them report success;
        /// returns whether the session is recording when it finishes.
        /// </summary>
        public async Task<bool> StartRecordingAsync()
        {
            await _sessionSync.WaitAsync();
            try {
                // Already recording returns false, while PauseRecordingAsync returns true when
                // already paused.
                if (IsRecording) { return false; }
                if (State != SessionState.Ready &&
                    State != SessionState.Paused) {
                    Log.Error("'Session': failed to start recording; session is not ready", null);
                    return false;
                }

                var deviceCentral = GetDeviceCentral();
                // Uses every device DeviceCentral reports as connected, not just bound ones;
                // binding happens in OnStateChanged once the state turns Recording.
                var devices = deviceCentral.GetConnectedDevices();
                if (devices.Count > 0) {
                    // Start recording on the device
                    var success = true;
                    // After the first device that fails, later devices are not asked to start and
                    // the session state is left unchanged.
                    foreach (var device in devices) {
                        if (success) {
                            success = await device.StartRecordingAsync();
                        }
                    }
                    // If all device recording started successfully update session
                    // otherwise do not change session state
                    if (success) {
                        // Read before the state changes, because OnStateChanged stamps the start
                        // time when leaving Ready; device errors are copied only on the very first
                        // start, not on resume.
                        var firstStart = Meta.StartTime == null;
                        State = SessionState.Recording;
                        UpdateVO2RelatedData();
                        await UpdateProtocol();
                        if (firstStart) {
                            await CopyRecentDeviceErrorsToSessionAsync(devices);
                        }
                    }
                }
                // The recording log sample is written whether or not recording started, including
                // when no device is connected.
                AddSessionLogItem(MeasurementRecordType.SessionRecording);
                return State == SessionState.Recording;
            }
            finally {
                _sessionSync.Release();
            }
        }

        /// <summary>
        /// Returns true if the session is paused afterwards, including when it already was; a
        /// session that is neither recording nor paused returns false.
        /// </summary>
        public async Task<bool> PauseRecordingAsync()
        {
            await _sessionSync.WaitAsync();
            try {
                if (IsPaused) { return true; }
                if (!IsRecording) { return false; }

                // The state changes before devices are stopped, so the forced save in
                // OnStateChanged already records Paused.
                State = SessionState.Paused;

                // Only devices bound to the session are stopped; the array snapshot keeps the loop
                // independent of later changes to _devices.
                var devices = _devices.ToArray();
                foreach (var device in devices) {
                    await device.StopRecordingAsync();
                }
                AddSessionLogItem(MeasurementRecordType.SessionPause);
                return IsPaused;
            }
            finally {
                _sessionSync.Release();
            }
        }

        public async Task<bool> ContinueRecordingAsync()
        {
            // Checked without the lock; StartRecordingAsync checks the state again under the
            // semaphore.
            if (!IsPaused) { return false; }
            return await StartRecordingAsync();
        }

        /// <summary>
        /// The finally block sets Complete even if stopping a device throws, and does so while
        /// still holding the semaphore, so OnStateChanged runs inside the lock.
        /// </summary>
        public async Task CompleteSessionAsync()
        {
            await _sessionSync.WaitAsync();
            try {
                // On an already completed session the finally assignment sets the same value and
                // triggers nothing.
                if (State == SessionState.Complete) { return; }

                AddSessionLogItem(MeasurementRecordType.SessionComplete);

                UpdateVO2RelatedData();

                // Devices are stopped in order until one reports failure; the rest are left as
                // they are, and the result does not affect completion.
                var success = true;
                var devices = _devices.ToArray();
                foreach (var device in devices) {
                    if (success) {
                        success = await device.StopRecordingAsync();
                    }
                }
            }
            finally {
                State = SessionState.Complete;
                _sessionSync.Release();
            }
        }

        /// <summary>
        /// Asks the user whether to skip to the next step, next phase or either, offering only what
        /// the current phase allows, and returns true only when the live processor actually moved.
        /// </summary>
        public async Task<bool> ProtocolGotoNextAsync()
        {
            if (!HasProtocolPlan || !ProtocolData.HasCurrentPhase) {
                return false;
            }
            var phase = ProtocolPlan.FindPhase(ProtocolData.CurrentPhaseId);
            if (phase == null) {
                return false;
            }

            bool nextPhase = phase.CanSkip;
            bool nextStep = phase.CanSkipStep;
            if (nextStep || nextPhase) {
                // The lock is held while the alert is open, so timed UpdateProtocol calls wait
                // until the user answers.
                await _protocolSync.WaitAsync().ConfigureAwait(false);
                try {
                    // With both options the text reads "Skip Ahead to Next Step or Phase?", with
                    // phase only "Skip Ahead to Next Phase?", and with step only it stays "Skip
                    // Ahead to Next".
                    string message = "Skip Ahead to Next";
                    if (nextStep && nextPhase) {
                        message += " Step or Phase?";
                    }
                    else if (nextPhase) {
                        message += " Phase?";
                    }
                    // A null button label hides that choice; the returned string is matched
                    // against the labels below, and Cancel or any other answer returns false.
                    var result = await UIHelper.ShowAlertAsync("Next", message, 
                        nextStep ? "Next Step" : null, 
                        nextPhase ? "Next Phase" : null, "Cancel", false);
                    switch (result) {
                        case "Next Step":
                            // Step skips pass the current elapsed time; phase skips take no time
                            // argument.
                            if (await _protocolProcessor.GotoNextStep(ElapsedTime)) {
                                ClearFutureMeasurementData();
                                return true;
                            }
                            break;
                        case "Next Phase":
                            if (await _protocolProcessor.GotoNextPhase()) {
                                ClearFutureMeasurementData();
                                return true;
                            }
                            break;
                        default:
                            return false;
                    }
                } catch (Exception e) {
                    // Errors from the dialog or the processor are logged and the method falls
                    // through to return false.
                    Log.Error(nameof(ProtocolGotoNextAsync), e);
                }
                finally {
                    _protocolSync.Release();
                }
            }
            return false;
        }

        public async Task ProtocolGotoPreviousAsync()
        {
            // Goes back without a confirmation dialog; the guard returns early when the session is
            // complete, has no plan or the processor cannot go back.
            if (!CanProtocolSkipToPrevious) { return; }

            await _protocolSync.WaitAsync().ConfigureAwait(false);
            try {
                if (await _protocolProcessor.GotoPrevious()) {
                    ClearFutureMeasurementData();
                }
            } finally {
                _protocolSync.Release();
            }
        }

        /// <summary>
        /// After a manual jump the future state is copied again from the live one, its processor
        /// restarts at the live elapsed time, and both future-intensity series are cleared so later
        /// ticks refill them from the new position.
        /// </summary>
        private void ClearFutureMeasurementData()
        {
            ProtocolData.CopyTo(_futureProtocolState);
            _protocolFutureProcessor.Reset(_protocolProcessor.ElaspedTime);
            Data.GetMeasurementsData(MeasurementType.FutureStepSpeedIntensity).Clear();
            Data.GetMeasurementsData(MeasurementType.FutureStepPowerIntensity).Clear();
        }

        /// <summary>
        /// An already bound device is ignored; otherwise it is tracked, its details go into Meta
        /// and a bind log sample is written.
        /// </summary>
        public void BindToSingleDevice(IDevice device)
        {
            if (!_devices.Contains(device)) {
                // Removing before adding keeps exactly one handler even if the device was
                // subscribed earlier.
                device.ConnectedStateChanged -= ConnectedStateChanged;
                device.ConnectedStateChanged += ConnectedStateChanged;
                _devices.Add(device);
                Meta.AddDeviceInformation(device);
                AddSessionLogItem(MeasurementRecordType.SessionBindDevice, detail: GetDeviceNameForLog(device));
            }
        }

        /// <summary>
        /// Returns a new list of bound devices that are neither disposed nor disconnected; _devices
        /// itself may still hold the others.
        /// </summary>
        public List<IDevice> GetBoundDevices()
        {
            return _devices.Where((x) => !x.IsDisposed && x.IsConnected).ToList();
        }

        /// <summary>
        /// Replaces the session athlete with a copy that differs only in weight, refreshes
        /// AthleteForSession and then raises AthleteWeightChanged; weight-based measurements are
        /// not recomputed here.
        /// </summary>
        public async Task SetAthleteWeightAsync(float weight)
        {
            // Set the athlete weight
            var previous = Meta.AthleteForSession;
            var current = new SessionAthlete(previous.Identification, weight, previous.WeightUnit, previous.Height, previous.HeightUnit);
            Meta.AthleteForSession = current;

            await UpdateAthleteMetaAsync();

            AthleteWeightChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same as the weight setter but for height, and without raising an event.
        /// </summary>
        public async Task SetAthleteHeightAsync(int height)
        {
            // Set the athlete height
            var previous = Meta.AthleteForSession;
            var current = new SessionAthlete(previous.Identification, previous.Weight, previous.WeightUnit, height, previous.HeightUnit);
            Meta.AthleteForSession = current;

            await UpdateAthleteMetaAsync();
        }

        /// <summary>
        /// Stores the training zones the user edited; null goes back to the computed ones.
        /// </summary>
        public void SetThresholds(CYMENIA.Common.Data.TrainingZones.TrainingZoneContainer value)
        {
            Meta.Thresholds = value;
        }

        /// <summary>
        /// Stores the maximal metrics the user edited; null goes back to the computed ones.
        /// </summary>
        public void SetMaximal(CYMENIA.Common.Data.MaximalMetrics.MaximalMetricsContainer value)
        {
            Meta.Maximal = value;
        }

        /// <summary>
        /// Rebuilds the per-kilogram oxygen and carbon dioxide series from their sources using
        /// AthleteForSession, so it sees a new weight only after UpdateAthleteMetaAsync has run.
        /// </summary>
        public void ReCalculateMeasurementsByAthleteWeight() 
        {
            var weightKilograms = AthleteForSession.WeightKilograms;
            if (Data.ContainsMeasurementData(MeasurementType.OxygenConsumption)) {
                var source = Data.GetMeasurementsData(MeasurementType.OxygenConsumption);
                var processed = Data.GetMeasurementsData(MeasurementType.OxygenConsumptionByWeight);
                processed.Clear();
                // A weight of zero or less leaves the derived series empty, yet the data is still
                // marked modified.
                if (weightKilograms > 0.0) {
                    foreach (var dp in source) {
                        // Each value is divided by body weight and rounded to one decimal, keeping
                        // the sample time: 2500 over 72.5 kg is 34.48, stored as 34.5.
                        var value = (float)Math.Round(dp.Value / weightKilograms, 1);
                        processed.Add(new MeasurementDataPoint(dp.Time, value, true));
                    }
                }
                Data.MarkModified("Data");
            }
            if (Data.ContainsMeasurementData(MeasurementType.CarbonDioxideProduction)) {
                var source = Data.GetMeasurementsData(MeasurementType.CarbonDioxideProduction);
                var processed = Data.GetMeasurementsData(MeasurementType.CarbonDioxideProductionByWeight);
                processed.Clear();
                if (weightKilograms > 0.0) {
                    foreach (var dp in source) {
                        var value = (float)Math.Round(dp.Value / weightKilograms, 1);
                        processed.Add(new MeasurementDataPoint(dp.Time, value, true));
                    }
                }
                Data.MarkModified("Data");
            }
        }

        #region Organizations and Athletes

        /// <summary>
        /// OrganizationForSession is never null afterwards: an empty id or a failed load yields a
        /// placeholder named "Not Found" that carries the stored id.
        /// </summary>
        public async Task UpdateOrganizationAsync()
        {
            Organization org = null;
            if (!string.IsNullOrEmpty(Meta.OrganizationId)) {
                org = await DefaultServiceLocator.Get<OrganizationManager>().LoadAsync(Meta.OrganizationId);
            }
            if (org == null) {
                org = new Organization(false, Meta.OrganizationId, SyncEntityVersion.ZERO, "Not Found", string.Empty);
            }
            OrganizationForSession = org;
        }

        public async Task<Athlete> FindAthleteForSessionAsync()
        {
            Athlete athlete = null;
            // A placeholder organization with an empty id skips the lookup.
            if (OrganizationForSession != null && !string.IsNullOrEmpty(OrganizationForSession.Identification)) {
                athlete = await DefaultServiceLocator.Get<AthleteProfileManager>().LoadAsync(OrganizationForSession, Meta.AthleteForSession.Identification);
            }
            if (athlete == null) {
                // The fallback athlete has "-1" identifiers and zero height and weight.
                athlete = new Athlete(false, "-1", "-1", SyncEntityVersion.ZERO, "Not Found", DateTime.MinValue, 0, CYMENIA.Common.Data.Units.HeightUnit.Centimeter, 0f, CYMENIA.Common.Data.Units.WeightUnit.Kilogram, CYMENIA.Common.Data.AthleteSex.Female, string.Empty);
            }
            return athlete;
        }

        /// <summary>
        /// Loads the athlete profile and overwrites its height, weight and their units with the
        /// session's stored values, so the session's measurements take precedence over the profile.
        /// </summary>
        public async Task UpdateAthleteMetaAsync()
        {
            // Update the session's athlete profile used
            var athlete = await FindAthleteForSessionAsync();
            // Update the athlete for session from the logged in user
            athlete.Height = Meta.AthleteForSession.Height;
            athlete.HeightUnit = Meta.AthleteForSession.HeightUnit;
            athlete.Weight = Meta.AthleteForSession.Weight;
            athlete.WeightUnit = Meta.AthleteForSession.WeightUnit;
            AthleteForSession = athlete;
        }

        #endregion

        /// <summary>
        /// Copies venturi size, mask size and volume correction mode into Meta; if no connected
        /// device has the handler, the earlier Meta values stay.
        /// </summary>
        void UpdateVO2RelatedData()
        {
            var devices = GetDeviceCentral().GetConnectedDevices();
            // The first device with a PeldeTix handler supplies the settings; any others are
            // ignored.
            foreach (var device in devices) {
                if (device.HasServiceHandler<PeldeTixHandler>()) {
                    var handler = device.GetServiceHandler<PeldeTixHandler>();
                    if (handler != null) {
                        Meta.VO2VenturiSize = handler.VenturiSize;
                        Meta.VO2MaskSize = handler.MaskSize;
                        Meta.VO2VolumeCorrectionMode = handler.VolumeCorrectionMode;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// An error is copied when it lies from zero up to, but not including, three minutes before
        /// the start, both compared in UTC: one 90 s before start is copied, one 5 s after start or
        /// 200 s before is not.
        /// </summary>
        async Task CopyRecentDeviceErrorsToSessionAsync(IEnumerable<IDevice> devices)
        {
            if (Meta.StartTime != null) {
                var startTime = Meta.StartTime.Value.ToUniversalTime();
                foreach (var device in devices) {
                    var deviceErrosList = device.DeviceErrors;
                    foreach (var error in deviceErrosList) {
                        var errorTime = error.TimeStamp.ToUniversalTime();
                        var timeSpan = startTime - errorTime;
                        if (timeSpan >= TimeSpan.Zero && timeSpan < TimeSpan.FromMinutes(3)) {
                            await GetSessionManager().SampleDeviceErrorAsync(this, device, error);
                        }
                    }
                }
            }
        }

        #region Device Management

        /// <summary>
        /// Resolved through the service locator on every call rather than stored.
        /// </summary>
        DeviceCentral GetDeviceCentral()
        {
            return DefaultServiceLocator.Get<DeviceCentral>();
        }

        SessionManager GetSessionManager()
        {
            return DefaultServiceLocator.Get<SessionManager>();
        }

        /// <summary>
        /// Both delegate to the SessionManager resolved at call time.
        /// </summary>
        public Task<bool> SaveAsync() => GetSessionManager().SaveAsync(this);

        public Task DeleteAsync() => GetSessionManager().DeleteAsync(this);

        /// <summary>
        /// Replaces the bound set: everything is unbound first, then the connected-devices
        /// subscription is renewed and each given device is bound.
        /// </summary>
        void BindToDevices(IEnumerable<IDevice> devices)
        {
            UnbindFromDevices();

            var deviceCentral = GetDeviceCentral();
            // Unsubscribing first keeps a single ConnectedDevicesChanged handler across repeated
            // binds.
            deviceCentral.ConnectedDevicesChanged -= ConnectedDeviceChange;
            deviceCentral.ConnectedDevicesChanged += ConnectedDeviceChange;

            foreach (var device in devices) {
                BindToSingleDevice(device);
            }
        }

        /// <summary>
        /// Works on a copy because UnbindFromSingleDevice removes from _devices; each device gets
        /// an unbind log sample, then the scanner is reevaluated.
        /// </summary>
        void UnbindFromDevices()
        {
            GetDeviceCentral().ConnectedDevicesChanged -= ConnectedDeviceChange;

            var copy = new List<IDevice>(_devices);
            foreach (var device in copy) {
                UnbindFromSingleDevice(device);
            }
            _devices.Clear();
            UpdateDeviceScanner();
        }

        void UnbindFromSingleDevice(IDevice device)
        {
            device.ConnectedStateChanged -= ConnectedStateChanged;
            _devices.Remove(device);
            AddSessionLogItem(MeasurementRecordType.SessionUnBindDevice, detail: GetDeviceNameForLog(device));
        }

        /// <summary>
        /// Refreshes each bound device's record in Meta, iterating a copy of the list.
        /// </summary>
        void UpdateDeviceInformation()
        {
            var copy = new List<IDevice>(_devices);
            foreach (var device in copy) {
                Meta.UpdateDeviceInformation(device);
            }
        }

        /// <summary>
        /// "-" for a null device; otherwise the display name or an empty string, with the hash
        /// appended in parentheses, as in "Name(hash)", only once interrogation has completed.
        /// </summary>
        string GetDeviceNameForLog(IDevice device)
        {
            string name = "-";
            if (device != null) {
                name = device.DisplayName ?? "";
                if (device.InterrogationState == DeviceInterrogationState.Completed) {
                    name = name + "(" + device.UniqueIdentifierHash + ")";
                }
            }
            return name;
        }

        /// <summary>
        /// Handles both device-list and per-device connection events, only while recording. After
        /// logging connected names, each bound device whose instance is disconnected or disposed is
        /// moved to a live connection with the same UniqueIdentifierHash.
        /// </summary>
        void OnConnectedDevicesChanged()
        {
            if (!IsRecording) { return; }

            var latestDevices = GetDeviceCentral().GetConnectedDevices();
            var copy = new List<IDevice>(_devices);
            // Log connected devices
            string names = string.Empty;
            foreach (var device in latestDevices) {
                var name = GetDeviceNameForLog(device);
                // Each name is followed by ", ", the last one included.
                names += name + ", ";
            }
            AddSessionLogItem(MeasurementRecordType.SessionDevicesChanged, detail: names);

            foreach (var device in copy) {
                // Try to reconnect to device
                try {
                    var match = latestDevices
                        .Where(x => x.UniqueIdentifierHash == device.UniqueIdentifierHash && !x.IsDisconnected)
                        .FirstOrDefault();
                    // Devices without a live replacement stay bound as they are, for the scanner
                    // to recover or forget.
                    if (match == null)
                        continue;

                    // Determine if we need to rebind to new connection
                    var needRebind = device.IsDisconnected || device.IsDisposed;
                    if (match != null && needRebind) {
                        UnbindFromSingleDevice(device);
                        BindToSingleDevice(match);
                        // Restarting recording on the new connection runs on the main thread
                        // without being awaited, so the event handler returns at once.
                        ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                        {
                            try {
                                // Up to six rounds: the first waits one second, the others five,
                                // so waiting alone adds up to 26 seconds, and each discovery call
                                // is wrapped in TimeoutAfter with seven seconds. The loop ends
                                // early when the session is neither recording nor paused or the
                                // device is disposed.
                                var maxRestartInterrogation = 6;
                                var restartInterrogationCount = 0;
                                while (restartInterrogationCount < maxRestartInterrogation &&
                                    match.InterrogationState != DeviceInterrogationState.Completed
                                ) {
                                    restartInterrogationCount++;
                                    await Task.Delay(restartInterrogationCount > 1 ? TimeSpan.FromSeconds(5) : TimeSpan.FromSeconds(1));
                                    if ((!IsRecording && !IsPaused) || match.IsDisposed) { break; }

                                    // Restart service discovery until interrogation completes
                                    if (match.InterrogationState == DeviceInterrogationState.Waiting ||
                                        match.InterrogationState == DeviceInterrogationState.InProgress
                                    ) {
                                        await match.DicoverServicesAsync().TimeoutAfter(TimeSpan.FromSeconds(7));
                                    }
                                    if (!IsRecording && !IsPaused) { break; }
                                }
                                // Recording restarts only on a connected, fully interrogated
                                // device while the session is still active; every other outcome
                                // disconnects it.
                                if (IsRecording || IsPaused) {
                                    if (match.IsConnected && match.InterrogationState == DeviceInterrogationState.Completed) {
                                        await match.StartRecordingAsync();
                                        return;
                                    }
                                }
                                match.Disconnect(false);
                            } catch (Exception e) {
                                Log.Error(e.Message, e);
                            }
                        }, true));
                    }
                } catch (Exception e) {
                    Log.Error(e.Message, e);
                }
            }

            // Reached even after per-device errors, so the scanner follows the new device list.
            UpdateDeviceScanner();
        }

        void ConnectedDeviceChange(object s, EventArgs e)
        {
            OnConnectedDevicesChanged();
        }

        void ConnectedStateChanged(object sender, EventArgs e)
        {
            OnConnectedDevicesChanged();
        }

        /// <summary>
        /// While not scanning, it first waits out DisconnectedDeviceScanDelay since the last stop.
        /// While recording or paused with a disconnected bound device, a scan over the same types
        /// that ran DisconnectedDeviceScanTimeout is stopped and devices silent for
        /// DisconnectedDeviceForgetTimeout are unbound; otherwise scanning starts with the current
        /// types.
        /// </summary>
        void UpdateDeviceScanner()
        {
            var isScanning = _deviceScanner != null && _deviceScanner.IsEnabled;
            if (!isScanning) {
                var elapsed = DateTime.Now - _deviceScannerEndTime;
                if (elapsed < SessionConstants.DisconnectedDeviceScanDelay) {
                    return;
                }
            }

            bool scanDevicesStop = true;
            // Filters a copy, so unbinding inside the loop below does not change the sequence
            // being enumerated; the filter is lazy and runs again on each use.
            var disconnected = new List<IDevice>(_devices).Where((x) => x.IsDisconnected);
            if (IsRecording || IsPaused) {
                // Start scan for discovery any disconnected devices
                if (isScanning || disconnected.Any()) {
                    scanDevicesStop = false;
                    if (_deviceScanner == null) {
                        var deviceCentral = GetDeviceCentral();
                        _deviceScanner = deviceCentral.CreateScanner("Session scanner");
                    }
                    var deviceTypesToScan = IOHelper.DeviceTypes;
                    // A scanner that is enabled but for a different set of device types is started
                    // again with the current set.
                    if (_deviceScanner.IsEnabled && _deviceScanner.DeviceTypesToScan.SetEquals(deviceTypesToScan)) {
                        var elapsed = DateTime.Now - _deviceScanner.ScanStartTime;
                        if (elapsed >= SessionConstants.DisconnectedDeviceScanTimeout) {
                            scanDevicesStop = true;
                            foreach (var device in disconnected) {
                                // Check if device should be forgotten
                                // if it hasn't connected after forget timeout
                                if (device.IsDisconnected &&
                                    DateTime.Now - device.LastMeasurmentTime >= SessionConstants.DisconnectedDeviceForgetTimeout
                                ) {
                                    UnbindFromSingleDevice(device);
                                }
                            }
                            AddSessionLogItem(MeasurementRecordType.SessionScanStop, detail: "timeout exceeded");
                        }
                    }
                    else {
                        _deviceScanner.Start(deviceTypesToScan);
                        AddSessionLogItem(MeasurementRecordType.SessionScanStart);
                    }
                }
            }
            // Also reached when the session is neither recording nor paused, which stops scanning
            // entirely; the end time starts the cooldown checked above.
            if (scanDevicesStop && _deviceScanner != null) {
                _deviceScannerEndTime = DateTime.Now;
                var scanner = _deviceScanner;
                _deviceScanner = null;
                // The field is cleared before stopping, so a new scanner can be created later even
                // if Stop or Dispose throws; such errors are swallowed.
                try {
                    scanner?.Stop();
                    scanner?.Dispose();
                    AddSessionLogItem(MeasurementRecordType.SessionScanStop);
                }
                catch (Exception) { }
            }
        }
        #endregion

        /// <summary>
        /// Periodic tick that does nothing unless recording; it adds the wall-clock time since the
        /// last tick, capped so ElapsedTime never exceeds MAXIMUM_SESSION_TIME.
        /// </summary>
        internal void UpdateElapsed()
        {
            if (!IsRecording) { return; }

            var now = DateTime.Now;
            var delta = now - _lastUpdateTime;
            // With ElapsedTime two seconds below the maximum and five seconds since the last tick,
            // only two seconds are added, and the check below then auto-pauses.
            if (ElapsedTime + delta > SessionConstants.MAXIMUM_SESSION_TIME) {
                delta = SessionConstants.MAXIMUM_SESSION_TIME - ElapsedTime;
            }
            ElapsedTime += delta;
            _lastUpdateTime = now;

            // Not awaited; UpdateProtocol takes _protocolSync itself, so overlapping ticks queue
            // up there.
            ThreadHelper.Forget(UpdateProtocol());

            // Check for maximum session run time
            if (ElapsedTime >= SessionConstants.MAXIMUM_SESSION_TIME) {
                AddSessionLogItem(MeasurementRecordType.SessionAutoPause, detail: "max recording time");
                ThreadHelper.Forget(PauseRecordingAsync());
            }

            // Check for measurement inactivity
            if (now - Data.LastSampleTime >= SessionConstants.InactivityPauseInterval) {
                var configuration = ConfigurationManager.Current;
                if (configuration != null && configuration.AutoPauseSessionMode == AutoPauseSessionModes.Enabled) {
                    AddSessionLogItem(MeasurementRecordType.SessionAutoPause, detail: "measurement inactivity");
                    // Both pause triggers may fire in the same tick; the second
                    // PauseRecordingAsync finds the session paused and returns.
                    ThreadHelper.Forget(PauseRecordingAsync());
                }
            }

            // Throttled, so most ticks do not save.
            SaveInProgressSession();

            RaisePropertyChanged("ElapsedTime");
            RaisePropertyChanged("RemainingProtocolTime");
            ElapsedTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves at most once per InprogressSaveTimeout, or InprogressBackgroundSaveTimeout in
        /// background mode; force bypasses the interval. The time is recorded before the save is
        /// queued.
        /// </summary>
        void SaveInProgressSession(bool force = false)
        {
            var now = DateTime.Now;
            var timeout = SessionConstants.InprogressSaveTimeout;
            if (UIHelper.BackgroundMode) {
                timeout = SessionConstants.InprogressBackgroundSaveTimeout;
            }
            if (force || now - _lastSaveTime >= timeout) {
                _lastSaveTime = now;
                ThreadHelper.RunOnBackgroundThread(() =>
                {
                    // Ensure current session hasn't changed
                    if (this == GetSessionManager().CurrentSession) {
                        ThreadHelper.Forget(GetSessionManager().SaveInProgressSessionAsync(this));
                    }
                });
            }
        }

        /// <summary>
        /// The future processor is driven to two minutes past the real elapsed time; both run under
        /// _protocolSync so skips cannot interleave with them.
        /// </summary>
        async Task UpdateProtocol()
        {
            if (HasProtocolPlan) {
                await _protocolSync.WaitAsync().ConfigureAwait(false);
                try {
                    await UpdateProtocol(_protocolProcessor, ElapsedTime);
                    await UpdateProtocol(_protocolFutureProcessor, ElapsedTime + TimeSpan.FromMinutes(2));
                }
                finally {
                    _protocolSync.Release();
                }
            }
        }

        /// <summary>
        /// Moves a processor toward elapsedTarget at most one second per update, so no boundary is
        /// jumped over in one call: from 10.0 s toward 12.5 s it asks for 11, 12, then 12.5, if the
        /// processor reaches each requested time. The body runs at least once even when already at
        /// the target.
        /// </summary>
        async Task UpdateProtocol(ProtocolProcessor processor, TimeSpan elapsedTarget)
        {
            var oneSecond = TimeSpan.FromSeconds(1);
            do {
                var realtime = processor.ElaspedTime;
                var delta = elapsedTarget - processor.ElaspedTime;
                if (delta < oneSecond) {
                    realtime += delta;
                }
                else {
                    realtime += oneSecond;
                }
                await processor.UpdateProtocol(realtime);
            }
            while (!processor.IsComplete && processor.ElaspedTime < elapsedTarget);
        }

        /// <summary>
        /// Only reevaluates the device scanner.
        /// </summary>
        internal void UpdateSession()
        {
            UpdateDeviceScanner();
        }

        /// <summary>
        /// Only the live processor's completion reaches here; the session is paused, not completed.
        /// </summary>
        void OnProtocolCompleted(object sender, EventArgs e)
        {
            ThreadHelper.Forget(PauseRecordingAsync());
            // Notify via message bus so view models can use it to
            // handoff to summary view
            MessageHelper.Send(new FinishWorkoutEvent(), null);
        }

        /// <summary>
        /// Logs the new position as "id:… phase:… step:… count:… value:… duration:…" with the
        /// duration in seconds, or an empty detail without a plan, then raises ProtocolStepChanged.
        /// </summary>
        void OnProtocolStepChanged(object sender, EventArgs e)
        {
            var data = string.Empty;
            if (HasProtocolPlan) {
                data = String.Format("id:{0} phase:{1} step:{2} count:{3} value:{4} duration:{5}",
                    ProtocolData.CurrentPhaseId,
                    ProtocolData.CurrentPhaseType,
                    ProtocolData.CurrentStepType,
                    ProtocolData.CurrentStepCount,
                    ProtocolData.CurrentStepValue,
                    ProtocolData.CurrentStepDurationTime.TotalSeconds);
            }
            AddSessionLogItem(MeasurementRecordType.ProtocolStepChanged, detail: data);
            ProtocolStepChanged?.Invoke(this, EventArgs.Empty);
        }

        async Task OnSyncEntityUpdate(SyncEntityUpdateEvent args)
        {
            if (args.Entity is SessionMeta meta) {
                if (Identification == meta.Identification) {
                    
                }
            }
            else if (args.Entity is SessionData data) {
                if (Identification == data.Identification) {
                }
            }
            await Task.FromResult(true);
        }

        /// <summary>
        /// Every session log sample passes through here; the SessionManager call is not awaited, so
        /// callers never wait for it.
        /// </summary>
        void AddSessionLogItem(MeasurementRecordType type, int value = 0, string detail = "")
        {
            ThreadHelper.Forget(GetSessionManager().SampleLogAsync(this, type, value, detail));
        }
    }
}
