using System;
using CYMENIA.Util;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    /// <summary>
    /// Handler for the advertisement-only sensor. Enabled is always true, and setting it does
    /// nothing. Unlike BaseHandler, it raises batches without checking the device state.
    /// </summary>
    public class MoxyAdvertisementHandler : IDeviceServiceHandler
    {
        #region Constructor

        public MoxyAdvertisementHandler(IDevice device)
        {
            Device = device;
        }

        #endregion

        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// The name is used exactly as spelled here.
        /// </summary>
        public string Name => "Moyx";

        /// <summary>
        /// Gets the device immedaitely.
        /// </summary>
        public IDevice Device { get; }

        public bool Enabled { get { return true; } set { } }

        public MoxyDeviceSettings Settings => Device.GetSettings<MoxyDeviceSettings>();

        public MeasurementChannel MeasurementChannel { get; set; }

        public bool SupportsMultipleMeasurementChannels => false;

        public float THb { get; set; }

        public float DeltaTHb { get; set; }

        #endregion

        #region Events

        public event MeasurementReceivedEventHandler MeasurementReceived;

        public event EventHandler<MeasurementValueBatch> MeasurementBatchReceived;

        public event EventHandler<DeviceError> DeviceErrorReceived;

        public MeasurementType[] MeasurementTypes
        {
            // A new array is created on each get.
            get
            {
                return new []
                {
                    MeasurementType.MoxyOhygenSaturation,
                    MeasurementType.MoxyTotalHemaglobin
                };
            }
        }

        public void DiscoverCharacteristics()
        {

        }

        public Task<bool> StartRecordingAsync()
        {
            Device.LogMessage("MoxyAdvertisementHandler StartRecordingAsync");
            return Task.FromResult<bool>(true);
        }

        public Task<bool> StopRecordingAsync()
        {

            Device.LogMessage("MoxyAdvertisementHandler StopRecordingAsync");
            return Task.FromResult<bool>(true);
        }

        public bool OnSettingsUpdated(IDeviceSetting value)
        {
            return true;
        }

        #endregion

        public void RaiseMeasurementReceived(MeasurementValueBatch batch)
        {
            MeasurementBatchReceived?.Invoke(this, batch);
        }

        /// <summary>
        /// A default elapsed time means using the current session's elapsed time. With no session
        /// it stays zero.
        /// </summary>
        public MeasurementValueBatch CreateMeasurementBatch(TimeSpan elapsedTime = default)
        {
            if(elapsedTime == default)
            {
                Session session = DefaultServiceLocator.Get<SessionManager>()?.CurrentSession;
                if (session != null)
                {
                    elapsedTime = session.ElapsedTime;
                }
            }

            return new MeasurementValueBatch(MeasurementChannel, elapsedTime);
        }
    }
}
