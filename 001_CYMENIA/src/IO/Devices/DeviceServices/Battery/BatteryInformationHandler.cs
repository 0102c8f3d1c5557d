/*
 * Reads the battery level characteristic and copies its first byte into the device's battery
 * information; it reports no measurement types and cannot be switched off.
 */
namespace CYMENIA.IO.Devices.DeviceServices.Battery
{
    public class BatteryInformationHandler : BaseBluetoothHandler<BaseDeviceServiceSettings>
    {
        public BatteryInformationHandler( IBluetoothDevice device, Bluetooth.IBluetoothService serviceInstance )
            : base( "Battery Information", device, serviceInstance, false, Bluetooth.BluetoothCharacteristicType.BatteryLevel )
        {
        }

        public override Common.Data.MeasurementType[] MeasurementTypes
        {
            get { return new Common.Data.MeasurementType[0]; }
        }
        /// <summary>
        /// Always enabled: the setter discards its value.
        /// </summary>
        public override bool Enabled
        {
            get { return true; }
            set { }
        }

        protected override void OnHandleValue( Bluetooth.BluetoothCharacteristicType dataType, byte[] data )
        {
            switch (dataType)
            {
                case Bluetooth.BluetoothCharacteristicType.BatteryLevel:
                    {
                        // Only byte 0 is used; a null or empty value keeps the previous level, and
                        // any other characteristic type falls through the switch with no effect.
                        if ( data != null && data.Length > 0 )
                        {
                            Device.BatteryInformation.Level = data[0];
                        }
                    }
                    break;
            }
        }
    }
}
