namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    using CYMENIA.Common;
    using CYMENIA.Common.Diagnostics;
    using CYMENIA.IO.Bluetooth;
    using CYMENIA.IO.IO;

    /// <summary>
    /// Declares the same two channels as MoxyHandler, but without a Bluetooth characteristic and
    /// without value handling of its own.
    /// </summary>
    public class MoxyAdvertisementHandler : BaseHandler<MoxySettings>
    {
        public MoxyAdvertisementHandler(IDevice device)
            : base("Moxy", device)
        {
        }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                return new MeasurementType[]
                {
                    MeasurementType.MuscleO2,
                    MeasurementType.StO2
                };
            }
        }

        public override bool SupportsMultipleMeasurementChannels
        {
            get { return true; }
        }
    }
}
