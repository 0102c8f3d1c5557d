/*
 * Turns running speed and cadence notifications into measurements. Each packet is parsed by
 * RunningSpeedCadenceMeasurementData, and its speed and cadence are raised as two separate
 * measurements every time, with no validity check here. Packets are ignored once the handler is
 * disposed or disabled.
 */
namespace CYMENIA.IO.Devices.DeviceServices.RunningSpeedCadence
{
    using CYMENIA.Common;
    using CYMENIA.Common.Data;
    using CYMENIA.IO.Bluetooth;

    public class RunningSpeedCadenceHandler : BaseBluetoothHandler<RunningSpeedCadenceSettings>
    {
        public RunningSpeedCadenceHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("Running Speed and Cadence", device, serviceInstance, false, BluetoothCharacteristicType.RSCMeasurement)
        {
        }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                return new MeasurementType[] {
                    MeasurementType.Speed, 
                    MeasurementType.Cadence
                };
            }
        }

        public override bool SupportsMultipleMeasurementChannels
        {
            get { return true; }
        }

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            if (this.IsDisposed || !this.Enabled)
                return;

            if (dataType == BluetoothCharacteristicType.RSCMeasurement)
            {
                RunningSpeedCadenceMeasurementData measurement = RunningSpeedCadenceMeasurementData.Parse(data);
                // A packet that failed to parse still raises both values as 0, since the parser
                // keeps its zero defaults on error.
                this.RaiseMeasurementReceived(MeasurementType.Speed, measurement.Speed);
                this.RaiseMeasurementReceived(MeasurementType.Cadence, measurement.Cadence);
            }
        }
    }
}
