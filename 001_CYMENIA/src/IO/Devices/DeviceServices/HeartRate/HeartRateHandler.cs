/*
 * Turns heart rate measurement notifications into measurements. Each packet is parsed by
 * HeartRateMeasurementData, then the heart rate and any RR intervals are raised one by one through
 * the base handler's RaiseMeasurementReceived. Packets are ignored once the handler is disposed or
 * disabled.
 */
namespace CYMENIA.IO.Devices.DeviceServices.HeartRate
{
    using CYMENIA.Common;
    using CYMENIA.Common.Data;
    using CYMENIA.IO.Bluetooth;

    public class HeartRateHandler : BaseBluetoothHandler<HeartRateSettings>
    {
        public HeartRateHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("Heart Rate", device, serviceInstance, false, BluetoothCharacteristicType.HeartRateMeasurement)
        {
        }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                return new MeasurementType[]
                {
                    MeasurementType.HeartRate,
                    MeasurementType.HeartRRInterval,
                };
            }
        }

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            // Notifications that arrive after disposal or while the handler is switched off are
            // dropped before any parsing.
            if (this.IsDisposed || !this.Enabled)
                return;

            if (dataType == BluetoothCharacteristicType.HeartRateMeasurement)
            {
                HeartRateMeasurementData measurement = HeartRateMeasurementData.Parse(data);

                // A heart rate of 0 drops the whole packet, RR intervals included, so RR values
                // are never raised without a heart rate beside them.
                if (measurement.HeartRate != 0)
                {
                    RaiseMeasurementReceived(MeasurementType.HeartRate, measurement.HeartRate);

                    if (measurement.HasRRIntervals)
                    {
                        // Every RR interval of a packet is raised, in the order received.
                        foreach (var rrInterval in measurement.RRIntervals)
                            RaiseMeasurementReceived(MeasurementType.HeartRRInterval, rrInterval);
                    }
                }
            }
        }
    }
}
