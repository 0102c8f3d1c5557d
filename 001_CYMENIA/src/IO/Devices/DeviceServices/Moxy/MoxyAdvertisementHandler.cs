using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    /// <summary>
    /// Handler for the advertisement-only sensor. It declares the same two channels as
    /// MoxyHandler, but without a Bluetooth characteristic: the device decodes each advertisement
    /// and raises the batch through this handler. Enabled is always true, and setting it does
    /// nothing.
    /// </summary>
    public partial class MoxyAdvertisementHandler : BaseHandler<MoxySettings>
    {
        #region Constructor

        public MoxyAdvertisementHandler(IDevice device)
            : base("Moxy", device)
        {
        }

        #endregion

        #region Properties

        public override bool Enabled { get { return true; } set { } }

        public MoxySettings Settings => Device.GetSettings<MoxySettings>();

        public override bool SupportsMultipleMeasurementChannels
        {
            get { return true; }
        }

        public float THb { get; set; }

        public float DeltaTHb { get; set; }

        public override MeasurementType[] MeasurementTypes
        {
            // A new array is created on each get.
            get
            {
                return new MeasurementType[]
                {
                    MeasurementType.SmO2,
                    MeasurementType.THb
                };
            }
        }

        #endregion

        #region Methods

        public override Task<bool> StartRecordingAsync()
        {
            Log.Debug("MoxyAdvertisementHandler StartRecordingAsync");
            return Task.FromResult<bool>(true);
        }

        public override Task<bool> StopRecordingAsync()
        {
            Log.Debug("MoxyAdvertisementHandler StopRecordingAsync");
            return Task.FromResult<bool>(true);
        }

        public override bool OnSettingsUpdated(IDeviceSetting value)
        {
            return true;
        }

        #endregion
    }
}
