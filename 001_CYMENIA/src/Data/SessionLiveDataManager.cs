using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Data.Model;
using CYMENIA.IO.Devices;
using CYMENIA.Util;

namespace CYMENIA.Data
{
    /// <summary>
    /// The live values of the current session as two streams of sample batches, each carrying
    /// samples of every measurement (subscribers filter by identifier):
    /// MeasurementRecorded has the points stored into the current session's series, including the
    /// MeasurementDataPoint.Posion marker a cleared or trimmed series sends; MeasurementReceived
    /// has every value the connected devices report, with or without a session, plus the values
    /// the session records without a device (protocol targets). Batches come every second or at
    /// 240 samples, whichever is first; empty batches are not sent.
    /// </summary>
    public class SessionLiveDataManager : BaseDisposable
    {
        private static readonly TimeSpan BufferTime = TimeSpan.FromSeconds(1);
        private const int BufferCount = 240;

        private readonly SessionManager _sessionManager;
        private readonly object _sync = new object();
        private readonly ISubject<IEnumerable<IMeasurementSample>> _recorded;
        private readonly ISubject<IMeasurementSample> _received;
        /// <summary>
        /// One subscription per series of the current session, by identifier.
        /// </summary>
        private readonly Dictionary<MeasurementIdentifier, IDisposable> _seriesSubscriptions = new Dictionary<MeasurementIdentifier, IDisposable>();
        private readonly List<IDeviceServiceHandler> _handlers = new List<IDeviceServiceHandler>();
        private readonly List<IDevice> _devices = new List<IDevice>();
        private Session _session;
        private int _knownSeriesCount;
        private DeviceCentral _deviceCentral;

        public SessionLiveDataManager(SessionManager sessionManager)
        {
            _sessionManager = sessionManager;
            // Subjects are called from device and timer threads, so their calls are serialized.
            _recorded = Subject.Synchronize(new Subject<IEnumerable<IMeasurementSample>>());
            _received = Subject.Synchronize(new Subject<IMeasurementSample>());

            _sessionManager.SessionChanged += OnSessionChanged;
            AttachSession(_sessionManager.CurrentSession);

            // Without a device central (nothing registered) only the recorded values flow.
            if (DefaultServiceLocator.IsRegistered<DeviceCentral>())
            {
                _deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();
                _deviceCentral.ConnectedDevicesChanged += OnConnectedDevicesChanged;
                BindToDevices();
            }
        }

        /// <summary>
        /// Samples stored into the current session's series, batched per series.
        /// </summary>
        public IObservable<IEnumerable<IMeasurementSample>> MeasurementRecorded => _recorded.AsObservable();

        /// <summary>
        /// Samples as they arrive, batched. Each read builds a new buffered pipeline.
        /// </summary>
        public IObservable<IEnumerable<IMeasurementSample>> MeasurementReceived =>
            _received.Buffer(BufferTime, BufferCount).Where(x => x.Count > 0).Select(x => (IEnumerable<IMeasurementSample>)x);

        #region Session

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            AttachSession(e.NewSession);
        }

        private void AttachSession(Session session)
        {
            lock (_sync)
            {
                if (_session != null)
                {
                    _session.ElapsedTimeChanged -= OnSessionUpdated;
                    _session.StateChanged -= OnSessionStateChanged;
                }
                foreach (var subscription in _seriesSubscriptions.Values)
                {
                    subscription.Dispose();
                }
                _seriesSubscriptions.Clear();
                _knownSeriesCount = 0;

                _session = session;
                if (session != null)
                {
                    session.ElapsedTimeChanged += OnSessionUpdated;
                    session.StateChanged += OnSessionStateChanged;
                }
            }
            UpdateSeriesSubscriptions();
        }

        private void OnSessionUpdated(object sender, EventArgs e)
        {
            UpdateSeriesSubscriptions();
        }

        private void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            UpdateSeriesSubscriptions();
        }

        /// <summary>
        /// Series are created as their first sample arrives, so the session's series are looked
        /// over on each elapsed-time tick and state change, and each new one is followed.
        /// </summary>
        private void UpdateSeriesSubscriptions()
        {
            lock (_sync)
            {
                var data = _session?.Data;
                if (data == null || data.Count == _knownSeriesCount)
                {
                    return;
                }

                MeasurementData[] series;
                try
                {
                    series = data.Measurements.ToArray();
                }
                catch (ArgumentException)
                {
                    // A series was added while copying; the next tick looks again.
                    return;
                }

                _knownSeriesCount = series.Length;
                foreach (var measurementData in series)
                {
                    if (measurementData != null && !_seriesSubscriptions.ContainsKey(measurementData.MeasurementIdentifier))
                    {
                        _seriesSubscriptions[measurementData.MeasurementIdentifier] = Subscribe(measurementData);
                    }
                }
            }
        }

        private IDisposable Subscribe(MeasurementData measurementData)
        {
            var identifier = measurementData.MeasurementIdentifier;
            var unit = measurementData.MeasurementUnit;
            return measurementData.MeasurementReceived.Subscribe(points =>
            {
                var samples = points.Select(x => (IMeasurementSample)MeasurementSample.Create(identifier, x, unit)).ToList();
                _recorded.OnNext(samples);

                // Values recorded without a device (no device id on the series) reach no device
                // handler, so they are received here.
                if (!measurementData.DeviceIdentifiers.Any())
                {
                    foreach (var sample in samples.Where(x => x.Data.IsReal))
                    {
                        _received.OnNext(sample);
                    }
                }
            });
        }

        #endregion

        #region Devices

        private void OnConnectedDevicesChanged(object sender, EventArgs e)
        {
            BindToDevices();
        }

        private void OnDeviceServicesChanged(object sender, EventArgs e)
        {
            BindToDevices();
        }

        /// <summary>
        /// Follows the measurement events of every handler of every connected device, dropping
        /// those of devices and handlers that are gone.
        /// </summary>
        private void BindToDevices()
        {
            lock (_sync)
            {
                foreach (var device in _devices)
                {
                    device.ServicesChanged -= OnDeviceServicesChanged;
                }
                foreach (var handler in _handlers)
                {
                    handler.MeasurementReceived -= OnHandlerMeasurementReceived;
                    handler.MeasurementBatchReceived -= OnHandlerMeasurementBatchReceived;
                }
                _devices.Clear();
                _handlers.Clear();

                if (IsDisposed || _deviceCentral == null)
                {
                    return;
                }

                foreach (var device in _deviceCentral.GetConnectedDevices())
                {
                    _devices.Add(device);
                    device.ServicesChanged += OnDeviceServicesChanged;
                    foreach (var handler in device.ServiceHandlers.ToList())
                    {
                        _handlers.Add(handler);
                        handler.MeasurementReceived += OnHandlerMeasurementReceived;
                        handler.MeasurementBatchReceived += OnHandlerMeasurementBatchReceived;
                    }
                }
            }
        }

        private void OnHandlerMeasurementReceived(object sender, MeasurementValue value, TimeSpan elapsed)
        {
            if (!IsActive(sender))
            {
                return;
            }
            // As when recording, a value without its own time is stamped with the session time.
            var time = elapsed == default(TimeSpan) ? (_session?.ElapsedTime ?? TimeSpan.Zero) : elapsed;
            _received.OnNext(MeasurementSample.Create(value.Id, time, value.Value));
        }

        private void OnHandlerMeasurementBatchReceived(object sender, MeasurementValueBatch batch)
        {
            if (!IsActive(sender))
            {
                return;
            }
            foreach (var value in batch.Items)
            {
                _received.OnNext(MeasurementSample.Create(value.Id, batch.Time, value.Value));
            }
        }

        /// <summary>
        /// Values of disposed or disabled handlers are not recorded, so they are not shown either.
        /// </summary>
        private static bool IsActive(object sender)
        {
            return sender is IDeviceServiceHandler handler && !handler.IsDisposed && handler.Enabled;
        }

        #endregion

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            _sessionManager.SessionChanged -= OnSessionChanged;
            if (_deviceCentral != null)
            {
                _deviceCentral.ConnectedDevicesChanged -= OnConnectedDevicesChanged;
            }
            AttachSession(null);
            BindToDevices();
            _recorded.OnCompleted();
            _received.OnCompleted();
        }
    }
}
