/*
 * Turns pulse oximeter continuous measurement notifications into SpO2 and heart rate measurements.
 * Each packet is parsed by PulseOximeterMeasurementData. Each of the two values is raised on its
 * own, only when it decoded to a finite number. Packets are ignored once the handler is disposed
 * or disabled.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PulseOximeter
{
    using CYMENIA.Common;
    using CYMENIA.Common.Data;
    using CYMENIA.Common.Diagnostics;
    using CYMENIA.IO.Bluetooth;
    using CYMENIA.IO.Devices.DeviceServices;
    using CYMENIA.Util;

    public class PulseOximeterHandler : BaseBluetoothHandler<PulseOximeterSettings>
    {
        public PulseOximeterHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("Pulse Oximeter", device, serviceInstance, false, BluetoothCharacteristicType.PLXContinuousMeasurement)
        {
        }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                return new MeasurementType[]
                {
                    MeasurementType.SpO2,
                    MeasurementType.HeartRate,
                };
            }
        }

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            if (this.IsDisposed || !this.Enabled)
                return;

            if (dataType == BluetoothCharacteristicType.PLXContinuousMeasurement)
            {
                PulseOximeterMeasurementData measurement = PulseOximeterMeasurementData.Parse(data);

                // The two checks are independent, so a packet with a usable pulse rate but a
                // non-finite SpO2 still raises the pulse rate as HeartRate.
                if (measurement.HasSPO2)
                    this.RaiseMeasurementReceived(MeasurementType.SpO2, measurement.SPO2);

                if (measurement.HasPulseRate)
                    this.RaiseMeasurementReceived(MeasurementType.HeartRate, measurement.PulseRate);
            }
        }
    }
}
