/*
 * Base for a device whose data arrives through service handlers. AddServiceHandler wires each
 * handler's measurement, batch and error events to private callbacks, which ignore disposed or
 * disabled handlers and pass the rest to fire-and-forget tasks. Measurements replace the latest
 * cached value per identifier and are then sampled into the current session. Errors are sampled,
 * kept in a rolling history and throttled before any alert is shown. LoadSettingsAsync loads
 * settings once per device key and pushes them to every handler, and SetSettings only has an
 * effect after that load. The handler list is guarded by _sync, and public readers get copies of
 * it.
 */
using System;
using CYMENIA.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;

namespace CYMENIA.IO.Devices
{
    public abstract class AbstractDevice :
        BaseObservableObject, IDevice
    {
        /// <summary>
        /// Shortest gap between two alerts for the same error code: a repeat that arrives less than
        /// three minutes after the last shown error with that code is recorded but not shown.
        /// </summary>
        public static readonly TimeSpan DeviceErrorNotifiactionLimit
            = TimeSpan.FromMinutes(3);

        private DeviceInterrogationState _interrogationState;
        private readonly List<IDeviceServiceHandler> _serviceHandlers;
        private readonly DeviceSettingsManager _settingsManager;
        private DeviceSettingsData _deviceSettings;

        /// <summary>
        /// Latest value per measurement identifier, where each new value replaces the old one.
        /// Reads and writes lock on the dictionary itself, not on _sync.
        /// </summary>
        private readonly Dictionary<MeasurementIdentifier, MeasurementValue> _measurementCache;

        /// <summary>
        /// Last shown error for each error code, whose Count adds up how many times that code has
        /// been shown. RecordDeviceErrorAsync uses it to throttle alerts, and StartRecordingAsync
        /// zeroes the counts.
        /// </summary>
        private readonly Dictionary<int, DeviceError> _recentDeviceErrors;
        /// <summary>
        /// Rolling history of received errors, limited to 1000 entries and to the 20 minutes before
        /// the newest one.
        /// </summary>
        private readonly List<DeviceError> _deviceErrors;

        /// <summary>
        /// True only while SetSettings is pushing a setting into the handlers. Handler calls to
        /// NotifyServiceUpdated in that window are dropped, and SetSettings raises at most one
        /// ServicesChanged itself.
        /// </summary>
        private bool _suppressServicesChangedNotification;

        #region properties

        /// <summary>
        /// New for each instance, so unlike UniqueIdentifierHash it does not survive a restart and
        /// cannot serve as a stored key.
        /// </summary>
        public Guid UUID { get; }
        public abstract bool IsValid { get; }
        public abstract Guid Identifier { get; }
        public abstract string DisplayName { get; }
        /// <summary>
        /// The base class always reports High, and subclasses that can measure signal override it.
        /// </summary>
        public virtual BluetoothPeripheralSignalStength SignalStrength
        {
            get { return BluetoothPeripheralSignalStength.High; }
        }

        /// <summary>
        /// Key for this device in configuration and settings. It is Information.ValueHash, followed
        /// by a dash and eight lowercase hex digits when that hash is not unique on its own and the
        /// device has a display name.
        /// </summary>
        public string UniqueIdentifierHash
        {
            get
            {
                var hash = Information.ValueHash;
                // When the information hash alone is not unique, a hex hash of the display name is
                // appended so devices of the same model stay apart. The hash is computed the same
                // way on every run, so stored keys still match after a restart.
                if (!Information.IsUniqueHash && !string.IsNullOrWhiteSpace(DisplayName))
                {
                    hash += "-" + GetStableHash(DisplayName);
                }
                return hash;
            }
        }

        /// <summary>
        /// Runs a multiply-xor hash over every UTF-16 char of the value. The unchecked block lets
        /// the 32-bit product wrap instead of throwing, and x8 formats the result as exactly eight
        /// hex digits with leading zeros kept.
        /// </summary>
        private static string GetStableHash(string value)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (var c in value)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash.ToString("x8");
            }
        }

        /// <summary>
        /// Asks the current configuration whether this device's UniqueIdentifierHash is marked
        /// preferred, so a change to the display name or the information hash also changes the
        /// answer.
        /// </summary>
        public bool IsPreferredDevice
        {
            get { return ConfigurationManager.Current.IsPreferredDevice(UniqueIdentifierHash); }
        }

        public DeviceInterrogationState InterrogationState
        {
            get { return _interrogationState; }
            protected set
            {
                // The old value has to be read before SetProperty overwrites the field, so the
                // event can carry both states. The event is raised only when SetProperty reports a
                // change, so assigning the same state again raises nothing.
                var previousState = _interrogationState;
                if (SetProperty(ref _interrogationState, value))
                {
                    OnInterrogationStatedChanged(value, previousState);
                }
            }
        }

        public abstract bool IsDisconnected { get; }
        public abstract bool IsDisconnecting { get; }
        public abstract bool IsConnected { get; }
        public abstract bool IsConnecting { get; }

        public abstract void Connect(bool userAction);
        public abstract void Disconnect(bool userAction);

        public DeviceInformation Information { get; }

        public DeviceBatteryInformation BatteryInformation { get; }

        public IEnumerable<IDeviceServiceHandler> ServiceHandlers
        {
            get
            {
                IEnumerable<IDeviceServiceHandler> handlers = null;
                // Copies the list under _sync, the lock that AddServiceHandler, DisposeHandlers
                // and LockServiceHandlers also take, so callers can enumerate the copy while
                // handlers are added or cleared.
                lock (_sync)
                {
                    handlers = new List<IDeviceServiceHandler>(_serviceHandlers);
                }

                return handlers;
            }
        }

        public IEnumerable<MeasurementIdentifier> MeasurementTypes
        {
            get
            {
                var serviceHandlers = this.ServiceHandlers;
                var result = new List<MeasurementIdentifier>();
                foreach (var handler in serviceHandlers)
                {
                    // Disposed or disabled handlers contribute nothing. Each type is paired with
                    // its handler's channel, so the same type on two channels gives two entries,
                    // while a pair already seen is skipped; the order follows the handlers' add
                    // order.
                    if (handler.IsDisposed || !handler.Enabled)
                    {
                        continue;
                    }

                    foreach (var mt in handler.MeasurementTypes)
                    {
                        var info = new MeasurementIdentifier(handler.MeasurementChannel, mt);
                        if (!result.Contains(info))
                        {
                            result.Add(info);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// T may be a handler class or an interface such as IPeldeTixHandler; any handler of that
        /// type, including a subclass, is found.
        /// </summary>
        public bool HasServiceHandler<T>() where T : IDeviceServiceHandler
        {
            foreach (var serviceHandler in this.ServiceHandlers)
            {
                if (serviceHandler is T)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first handler in add order that is a T, whether or not it is enabled, and
        /// null when none matches.
        /// </summary>
        public T GetServiceHandler<T>() where T : class, IDeviceServiceHandler
        {
            foreach (var serviceHandler in this.ServiceHandlers)
            {
                if (serviceHandler is T handler)
                {
                    return handler;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the type alone, on any channel, and sees only enabled, undisposed handlers
        /// because it goes through MeasurementTypes.
        /// </summary>
        public bool HasMeasurementType(MeasurementType type)
        {
            foreach (var info in this.MeasurementTypes)
            {
                if (info.Type == type)
                {
                    return true;
                }
            }
            return false;
        }

        public IList<DeviceError> DeviceErrors
        {
            get
            {
                // Returns a copy, so callers can change or keep the list without touching the
                // rolling history.
                return new List<DeviceError>(_deviceErrors);
            }
        }

        #endregion

        /// <summary>
        /// Unlike MeasurementTypes, this checks only Enabled and not IsDisposed. The SortedSet
        /// drops duplicate identifiers and returns them in the order MeasurementIdentifier compares
        /// by, not in handler order.
        /// </summary>
        public IEnumerable<MeasurementIdentifier> GetEnabledMeasurementTypes()
        {
            var measurementTypes = new SortedSet<MeasurementIdentifier>();
            foreach (var service in this.ServiceHandlers)
            {
                if (service.Enabled)
                {
                    var serviceMeasurementTypes = service.MeasurementTypes.Select(x => MeasurementIdentifier.Create(service.MeasurementChannel, x));
                    measurementTypes.UnionWith(serviceMeasurementTypes);
                }
            }
            return measurementTypes;
        }

        /// <summary>
        /// Returns the first enabled handler, in add order, whose measurement types include the
        /// given type on any channel, or null when none does.
        /// </summary>
        public IDeviceServiceHandler GetServiceHandlerForMeasurement(MeasurementType type)
        {
            foreach (var handler in ServiceHandlers)
            {
                if (handler.Enabled && handler.MeasurementTypes.Contains(type))
                {
                    return handler;
                }
            }
            return null;
        }

        /// <summary>
        /// The base version finds nothing and reports success at once; devices with services to
        /// find override it.
        /// </summary>
        public virtual async Task<bool> DicoverServicesAsync()
        {
            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// The base version sets the state to InProgress and then at once to Completed, so
        /// listeners of InterrogationStateChanged see both steps in that order, each only if it
        /// differs from the state before it.
        /// </summary>
        public virtual void Interrogate(TimeSpan maximumInterrogationTime, Action<IDevice> onSuccess)
        {
            InterrogationState = DeviceInterrogationState.InProgress;
            InterrogationState = DeviceInterrogationState.Completed;
        }

        #region events

        public event EventHandler<DeviceInterrogationStateChangedEventArgs> InterrogationStateChanged;
        public event EventHandler<EventArgs> ServicesChanged;
        public event EventHandler<EventArgs> ConnectedStateChanged;
        public event EventHandler<DeviceValueChangedEventArgs> DeviceValueChanged;

        #endregion

        #region ctor

        /// <summary>
        /// Guards _serviceHandlers. A field initializer sets it, so it already exists when the
        /// constructor body runs.
        /// </summary>
        private Object _sync = new Object();

        public AbstractDevice(DeviceSettingsManager deviceSettings)
        {
            if (deviceSettings == null)
            {
                throw new NullReferenceException("deviceSettings");
            }
            this.UUID = Guid.NewGuid();
            _settingsManager = deviceSettings;
            _serviceHandlers = new List<IDeviceServiceHandler>(12);
            _measurementCache = new Dictionary<MeasurementIdentifier, MeasurementValue>(32);
            // Room for 1001 errors, because RecordDeviceErrorAsync adds the new error before
            // trimming the list back to 1000.
            _recentDeviceErrors = new Dictionary<int, DeviceError>(1001);
            _deviceErrors = new List<DeviceError>(1001);

            _interrogationState = DeviceInterrogationState.Waiting;

            this.BatteryInformation = new DeviceBatteryInformation();
            this.Information = new DeviceInformation();
            // Starts at construction time, so LastMeasurmentTime holds a real local time even
            // before any measurement has arrived.
            this.LastMeasurmentTime = DateTime.Now;
        }

        #endregion

        public async Task<bool> StartRecordingAsync()
        {
            var result = true;
            foreach (var handler in this.ServiceHandlers)
            {
                // Handlers are started one at a time, in add order. Because && stops at the first
                // false, once a handler reports failure the rest are not started and the method
                // returns false.
                result = result && await handler.StartRecordingAsync();
            }

            if (result)
            {
                // Only after every handler has started, each remembered error code gets Count
                // zero, so each code may again be shown up to three times. The stored timestamps
                // stay, so the three-minute gap still applies.
                foreach (var errorCode in _recentDeviceErrors.Keys)
                {
                    _recentDeviceErrors[errorCode].Count = 0;
                }
            }

            return result;
        }

        public async Task<bool> StopRecordingAsync()
        {
            var result = true;
            foreach (var handler in this.ServiceHandlers)
            {
                // This uses the same short-circuit as StartRecordingAsync: after the first false,
                // the remaining handlers are not stopped.
                result = result && await handler.StopRecordingAsync();
            }
            return result;
        }

        /// <summary>
        /// Looks up the latest value cached by the record methods. An identifier that was never
        /// received yields the type's default value.
        /// </summary>
        public MeasurementValue GetMostRecentData(MeasurementIdentifier typeId)
        {
            MeasurementValue result;
            lock (_measurementCache)
            {
                _measurementCache.TryGetValue(typeId, out result);
            }
            return result;
        }

        public DateTime LastMeasurmentTime { get; private set; }

        public async Task LoadSettingsAsync()
        {
            var deviceIdentification = (string)null;
            lock (_sync)
            {
                deviceIdentification = this.UniqueIdentifierHash;

                if (string.IsNullOrWhiteSpace(deviceIdentification))
                {
                    // With no usable hash, the Guid Identifier is used in the n format, which is
                    // 32 hex digits without dashes.
                    deviceIdentification = this.Identifier.ToString("n");
                }

                // Settings already loaded for the same key are kept as they are, so repeated calls
                // neither reload them nor push them into the handlers again.
                if (_deviceSettings != null
                    && _deviceSettings.DeviceIdentification == deviceIdentification)
                {
                    return;
                }
            }

            // The load runs outside the lock because await is not allowed inside a lock block. A
            // null result leaves the device without settings, and later SetSettings calls then do
            // nothing.
            _deviceSettings = await _settingsManager
                .LoadAsync(deviceIdentification);

            var settings = _deviceSettings;
            if (settings != null)
            {
                // Every setting is handed to every handler, one handler at a time, so a handler
                // added after this call does not receive them here.
                foreach (var handler in this.ServiceHandlers)
                {
                    foreach (var deviceSetting in settings.GetAllSettings())
                    {
                        handler.OnSettingsUpdated(deviceSetting);
                    }
                }
            }
        }

        public T GetSettings<T>()
            where T : class, IDeviceSetting, new()
        {
            var value = _deviceSettings?.GetSettings<T>();

            if (value != null)
            {
                return value;
            }

            // A missing setting gives a new default instance that is not stored in the device
            // settings, so changing that instance alone changes nothing stored.
            return new T();
        }

        public void SetSettings(IDeviceSetting value)
        {
            // Before LoadSettingsAsync has loaded settings this does nothing: the value is neither
            // stored nor passed to the handlers.
            if (_deviceSettings != null)
            {
                _deviceSettings?.SetSettings(value);

                var changed = false;
                _suppressServicesChangedNotification = true;

                try
                {
                    foreach (var handler in this.ServiceHandlers)
                    {
                        // The handler call comes before || changed, so every handler receives the
                        // setting even after an earlier one reported a change. changed ends up
                        // true if any handler reported one.
                        changed = handler.OnSettingsUpdated(value) || changed;
                    }

                    if (changed)
                    {
                        ServicesChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    // The flag is cleared in finally, so a handler that throws cannot leave
                    // NotifyServiceUpdated muted.
                    _suppressServicesChangedNotification = false;
                }
            }
        }

        public void NotifyServiceUpdated(IDeviceServiceHandler sender)
        {
            // Calls are dropped while SetSettings runs, after disposal, and from a handler whose
            // Device is another object, so only this device's own handlers can raise
            // ServicesChanged here.
            if (_suppressServicesChangedNotification
                || IsDisposed
                || sender == null
                || !ReferenceEquals(sender.Device, this))
            {
                return;
            }

            ServicesChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void NotifyDeviceInformationUpdated()
        {
            if (IsDisposed)
            {
                return;
            }
        }

        public void NotifyDeviceValueChanged(string name, object newValue)
        {
            if (IsDisposed)
            {
                return;
            }

            DeviceValueChanged?.Invoke(this, new DeviceValueChangedEventArgs(this, name, newValue));
        }

        #region sampling

        private void OnDeviceErrorReceived(object sender, DeviceError error)
        {
            if (IsDisposed || sender == null || !(sender is IDeviceServiceHandler))
            {
                return;
            }

            if (((IDeviceServiceHandler)sender).IsDisposed
                || !((IDeviceServiceHandler)sender).Enabled)
            {
                return;
            }

            // The work is handed off without awaiting, so the handler raising the event is not
            // held up by session sampling or alerts.
            ThreadHelper.Forget(this.RecordDeviceErrorAsync(error));
        }

        private async Task RecordDeviceErrorAsync(DeviceError value)
        {
            var reportError = false;
            // A fresh error is built instead of reusing the received one. It takes this device's
            // display name, the current UTC time, zero duration and a Count of 1.
            var error = new DeviceError(value.ErrorCode, this.DisplayName, DateTime.UtcNow, TimeSpan.Zero, 1);

            // Sampling into the session comes before any filtering, so every error is recorded
            // even when no alert is shown for it.
            var session = this.GetCurrentSession();
            if (session != null)
            {
                await this.GetSessionManager().SampleDeviceErrorAsync(session, this, error);
            }

            lock (_deviceErrors)
            {
                _deviceErrors.Add(error);
                // i moves on only when nothing is removed. Entries over the 1000 cap are taken
                // from the front, which holds the oldest because errors are appended, and any
                // entry more than 20 minutes older than the new error is removed too. With 1001
                // entries, index 0 is removed and the age check then decides for the rest.
                for (var i = 0; i < _deviceErrors.Count();)
                {
                    if (_deviceErrors.Count() > 1000
                        || ((error.TimeStamp - _deviceErrors[i].TimeStamp) > TimeSpan.FromMinutes(20)))
                    {
                        _deviceErrors.RemoveAt(i);
                        continue;
                    }

                    ++i;
                }

                var configuration = ConfigurationManager.Current;
                if (configuration != null)
                {
                    // Returning here leaves the error in the history, but _recentDeviceErrors is
                    // not updated and no alert is shown.
                    if (configuration.ShowDeviceErrorLevel == DeviceErrorLevel.None)
                    {
                        // user choose to show no errors
                        return;
                    }
                    // Only errors whose level is at or below the configured level are considered
                    // for display.
                    if (error.ErrorLevel <= configuration.ShowDeviceErrorLevel)
                    {
                        if (_recentDeviceErrors.ContainsKey(error.ErrorCode))
                        {
                            // For a repeated code, the new Count is 1 plus the stored count, which
                            // counts shown alerts. After three shown alerts, the fourth gets Count
                            // 4 and is dropped, and so is every later one until
                            // StartRecordingAsync zeroes the counts.
                            error.Count += _recentDeviceErrors[error.ErrorCode].Count;
                            if (error.Count > 3)
                            {
                                return;
                            }
                            // A repeat within three minutes of the last shown error is dropped.
                            // Since the stored entry is not replaced, the gap keeps being measured
                            // from that last shown error.
                            if ((error.TimeStamp - _recentDeviceErrors[error.ErrorCode].TimeStamp) < DeviceErrorNotifiactionLimit)
                            {
                                return;
                            }
                        }

                        // Only shown errors are stored, each carrying its running count; a first
                        // occurrence goes in with Count 1.
                        _recentDeviceErrors[error.ErrorCode] = error;
                        reportError = true;
                    }
                }
            }

            if (reportError)
            {
                var title = DeviceErrorToString.GetErrorHeader(error.ErrorCode);
                var description = DeviceErrorToString.GetErrorDescription(error.ErrorCode);
                var option = DeviceErrorDisplayOptionsHelper.GetErrorDisplayOption(error);
                // Options other than these two show nothing. A subtle alert closes itself after
                // three seconds, while a dismissable one waits for the user; both are started
                // without awaiting, after the lock has been released.
                switch (option)
                {
                    case DeviceErrorDisplayOptions.SubtleAlert:
                        ThreadHelper.Forget(UIHelper.ShowProgressAsync(title, description, TimeSpan.FromSeconds(3), "OK"));
                        break;

                    case DeviceErrorDisplayOptions.DismissableAlert:
                        ThreadHelper.Forget(UIHelper.ShowNotificationAsync(title, description));
                        break;
                }
            }
        }

        /// <summary>
        /// A default measurementTime means no time was given, and RecordMeasurementAsync may then
        /// take the session's elapsed time instead.
        /// </summary>
        private void OnMeasurementReceived(object sender, MeasurementValue measurement, TimeSpan measurementTime = default(TimeSpan))
        {
            if (IsDisposed || sender == null || !(sender is IDeviceServiceHandler))
            {
                return;
            }

            if (((IDeviceServiceHandler)sender).IsDisposed
                || !((IDeviceServiceHandler)sender).Enabled)
            {
                return;
            }

            ThreadHelper.Forget(this.RecordMeasurementAsync(measurement, measurementTime));
        }

        private void OnMeasurementBatchReceived(object sender, MeasurementValueBatch batch)
        {
            if (IsDisposed || sender == null || !(sender is IDeviceServiceHandler))
            {
                return;
            }

            if (((IDeviceServiceHandler)sender).IsDisposed
                || !((IDeviceServiceHandler)sender).Enabled)
            {
                return;
            }

            ThreadHelper.Forget(this.RecordMeasurementBatchAsync(batch));
        }

        private async Task RecordMeasurementAsync(MeasurementValue measurement, TimeSpan measurementTime)
        {
            if (IsDisposed)
            {
                return;
            }

            this.LastMeasurmentTime = DateTime.Now;
            lock (_measurementCache)
            {
                // The newest value for an identifier replaces the previous one.
                _measurementCache[measurement.Id] = measurement;
            }

            var session = this.GetCurrentSession();
            if (session != null)
            {
                // When no time was supplied, the session's elapsed time is used if the session has
                // Meta; otherwise a zero time is passed on.
                if (session?.Meta != null && measurementTime.Equals(default(TimeSpan)))
                {
                    measurementTime = session.ElapsedTime;
                }

                await this.GetSessionManager().SampleDataAsync(session, this, measurement, measurementTime);
            }
        }

        private async Task RecordMeasurementBatchAsync(MeasurementValueBatch batch)
        {
            if (IsDisposed)
            {
                return;
            }

            this.LastMeasurmentTime = DateTime.Now;
            lock (_measurementCache)
            {
                foreach (var item in batch.Items)
                {
                    // All items of a batch go into the cache under one lock, with later items
                    // replacing earlier ones that have the same Id. The batch is then sampled as a
                    // whole.
                    _measurementCache[item.Id] = item;
                }
            }

            var session = this.GetCurrentSession();
            if (session != null)
            {
                await this.GetSessionManager().SampleDataAsync(session, this, batch);
            }
        }

        #endregion

        protected List<IDeviceServiceHandler> GetServiceHandlers()
        {
            // Returns the live list, not a copy, so code that reads or changes it while other
            // threads may run needs LockServiceHandlers around the access.
            return _serviceHandlers;
        }

        /// <summary>
        /// Enters or exits the same monitor as _sync. Each call with true must be matched by a call
        /// with false on the same thread, since Monitor.Exit throws when the calling thread does
        /// not hold the lock.
        /// </summary>
        protected void LockServiceHandlers(bool enable)
        {
            if (enable)
            {
                System.Threading.Monitor.Enter(_sync);
                return;
            }
            System.Threading.Monitor.Exit(_sync);
        }

        protected void AddServiceHandler(IDeviceServiceHandler handler)
        {
            if (handler != null)
            {
                lock (_sync)
                {
                    _serviceHandlers.Add(handler);
                }

                // Removing each callback before adding it keeps a handler passed in twice from
                // getting two subscriptions, though the list then holds that handler twice.
                handler.MeasurementReceived -= OnMeasurementReceived;
                handler.MeasurementReceived += OnMeasurementReceived;
                handler.MeasurementBatchReceived -= OnMeasurementBatchReceived;
                handler.MeasurementBatchReceived += OnMeasurementBatchReceived;
                handler.DeviceErrorReceived -= OnDeviceErrorReceived;
                handler.DeviceErrorReceived += OnDeviceErrorReceived;
            }
        }

        protected void RaiseServicesChanged()
        {
            ServicesChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseConnectedStateChanged()
        {
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected SessionManager GetSessionManager()
        {
            return DefaultServiceLocator.Get<SessionManager>();
        }

        /// <summary>
        /// The manager is looked up on every call. This returns null when there is no manager or no
        /// session, and callers use GetSessionManager only after this check has returned a session.
        /// </summary>
        protected Session GetCurrentSession()
        {
            return DefaultServiceLocator.Get<SessionManager>()?.CurrentSession;
        }

        protected void OnInterrogationStatedChanged(DeviceInterrogationState newState, DeviceInterrogationState oldState)
        {
            if (IsDisposed)
            {
                return;
            }
            InterrogationStateChanged?.Invoke(this, new DeviceInterrogationStateChangedEventArgs(this, newState, oldState));
        }

        protected void DisposeHandlers()
        {
            lock (_sync)
            {
                // Every handler is disposed and the list is emptied under _sync, so
                // ServiceHandlers copies taken afterwards are empty.
                foreach (var handler in _serviceHandlers)
                {
                    handler.Dispose();
                }
                _serviceHandlers.Clear();
            }
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            DisposeHandlers();
            // Setting the event fields to null drops their subscribers, so no further
            // InterrogationStateChanged or ServicesChanged event reaches them.
            InterrogationStateChanged = null;
            ServicesChanged = null;
        }

        private string GetMeasurementCacheKey(MeasurementChannel channel, MeasurementType type)
        {
            return $"{channel}-{type}";
        }
    }
}
