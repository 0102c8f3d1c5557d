/*
 * Base for every device service handler. It ties a handler to its device, keeps the Enabled flag
 * and the measurement channel in the device's settings object of type T, and raises measurements
 * and device errors to listeners. Subclasses decode data in OnHandleValue and report it through
 * RaiseMeasurementReceived, or through CreateMeasurementBatch followed by the batch overload. Both
 * raise paths drop data unless the device is connected, not disposed and fully interrogated.
 * Setting changes are saved through Device.SetSettings and announced through
 * Device.NotifyServiceUpdated.
 */
using System;
using CYMENIA.Util;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices
{
    public abstract class BaseHandler<T> : BaseDisposable, IDeviceServiceHandler
        where T : BaseDeviceServiceSettings, new()
    {
        #region Constructor

        public BaseHandler(string name, IDevice device)
        {
            // Checked first because the settings lookup below goes through Device.
            if (device == null) { throw new NullReferenceException("device"); }

            Name = name;
            Device = device;

            T settings = GetServiceSettings();
            // Enabled is read once here and then cached in _enabled; later changes made directly
            // to the stored settings are not seen by the getter.
            _enabled = settings.Enabled;
        }
        #endregion

        #region Fields
        private bool _enabled;
        #endregion

        #region Methods

        public string Name { get; }

        public IDevice Device { get; }

        public Session CurrentSession
        {
            get { return DefaultServiceLocator.Get<SessionManager>()?.CurrentSession; }
        }



        #region Measurement Stuff

        public virtual MeasurementChannel MeasurementChannel
        {
            get
            {
                // Handlers with a single channel always report Default, whatever the saved value.
                if (!SupportsMultipleMeasurementChannels) { return MeasurementChannel.Default; }

                // Read from the settings on every get, so a channel saved elsewhere takes effect
                // at once.
                T settings = GetServiceSettings();
                return settings.MeasurementChannel;
            }
            set
            {
                if (IsDisposed) { return; }

                T settings = GetServiceSettings();

                // Saving and notification happen only on a real change, so assigning the current
                // channel does nothing.
                if (settings.MeasurementChannel != value)
                {
                    settings.MeasurementChannel = value;
                    Device.SetSettings(settings);
                    Device.NotifyServiceUpdated(this);
                }
            }
        }

        public virtual bool SupportsMultipleMeasurementChannels => false;

        public abstract MeasurementType[] MeasurementTypes { get; }

        public event MeasurementReceivedEventHandler MeasurementReceived;

        public event EventHandler<MeasurementValueBatch> MeasurementBatchReceived;
        #endregion

        public virtual bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (IsDisposed) { return; }

                if (_enabled != value)
                {
                    _enabled = value;

                    T settings = GetServiceSettings();
                    settings.Enabled = _enabled;

                    Device.SetSettings(settings);
                    Device.NotifyServiceUpdated(this);
                }
            }
        }

        public event EventHandler<DeviceError> DeviceErrorReceived;

        public virtual void DiscoverCharacteristics()
        {

        }

        public virtual async Task<bool> StartRecordingAsync()
        {
            return await Task.FromResult(true);
        }

        public virtual async Task<bool> StopRecordingAsync()
        {
            return await Task.FromResult(true);
        }

        public virtual bool OnSettingsUpdated(IDeviceSetting value)
        {
            // Only settings of this handler's own type T are accepted; any other setting type
            // returns false and notifies nothing.
            if (value as T != null)
            {
                Device.NotifyServiceUpdated(this);
                return true;
            }

            return false;
        }

        protected T GetServiceSettings()
        {
            return Device.GetSettings<T>();
        }

        protected virtual void OnHandleSubscriptionChanged(IBluetoothCharacteristic characteristic)
        {

        }

        protected virtual void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {

        }

        public void RaiseMeasurementReceived(MeasurementType type, float value, TimeSpan elapsed = default(TimeSpan))
        {
            if (IsDeviceReadyToRaiseMeasurements)
            {
                MeasurementReceived?.Invoke(this, new MeasurementValue(MeasurementChannel, type, value), elapsed);
            }
        }

        public MeasurementValueBatch CreateMeasurementBatch(TimeSpan elapsedTime = default(TimeSpan))
        {
            // A zero elapsed time, whether passed in or defaulted, means the session clock is
            // used: with a session 2 minutes in, the batch gets 00:02:00, and with no session it
            // stays zero.
            if (elapsedTime == default(TimeSpan))
            {
                Session session = CurrentSession;

                if (session != null)
                {
                    elapsedTime = session.ElapsedTime;
                }
            }

            return new MeasurementValueBatch(MeasurementChannel, elapsedTime);
        }

        public void RaiseMeasurementReceived(MeasurementValueBatch batch)
        {
            if (IsDeviceReadyToRaiseMeasurements)
            {
                MeasurementBatchReceived?.Invoke(this, batch);
            }
        }

        protected bool IsDeviceReadyToRaiseMeasurements
        {
            get
            {
                // All four conditions must hold; for example, a connected device whose
                // interrogation is still in progress raises nothing.
                return Device != null && !Device.IsDisposed && Device.IsConnected && Device.InterrogationState == DeviceInterrogationState.Completed;
            }
        }

        protected void RaiseDeviceErrorReceived(int errorCode)
        {
            DeviceErrorReceived?.Invoke(this, new DeviceError(errorCode));
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            // Listeners are dropped after base disposal, and the device is then told that this
            // handler changed.
            MeasurementReceived = null;
            DeviceErrorReceived = null;
            Device.NotifyServiceUpdated(this);
        }

        #endregion
    }
}
