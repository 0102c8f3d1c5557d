/*
 * Bluetooth handler that listens to the temperature measurement characteristic, parses each
 * notified payload and raises a Temperature measurement.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.HealthThermometer
{
    public class HealthThermometerHandler : BaseBluetoothHandler<HealthThermometerSettings>
    {
        public HealthThermometerHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("Health Thermometer", device, serviceInstance, false, BluetoothCharacteristicType.TemperatureMeasurement) { }

        public override MeasurementType[] MeasurementTypes => new MeasurementType[] { MeasurementType.Temperature };

        #region BaseBluetoothHandler

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            // Values arriving after disposal or while the handler is disabled are dropped.
            if (IsDisposed || !Enabled)
                return;

            if (dataType == BluetoothCharacteristicType.TemperatureMeasurement)
            {
                var d = HealthThermometerMeasurementData.Parse(data);

                // The parser leaves Temperature at 0 for an absent, non-finite or unparseable
                // reading, so a zero is taken as no reading; a true zero-degree reading is dropped
                // as well.
                if (!MathUtil.FloatEquals(d.Temperature, 0f))
                    RaiseMeasurementReceived(MeasurementType.Temperature, d.Temperature);
            }
        }

        #endregion
    }

}
