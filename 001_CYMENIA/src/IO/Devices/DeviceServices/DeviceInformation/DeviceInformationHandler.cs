/*
 * Collects identity strings from a device information service and keeps a DeviceInformationRecord
 * rebuilt after every identity or revision value. OnHandleValue decodes each characteristic into
 * its property and calls UpdateDeviceInformation, which judges validity only from the identity
 * fields whose characteristics the service exposes and notifies the device when those are all
 * non-blank. Battery level is written straight to the device and never rebuilds the record. Values
 * may arrive in any order; each rebuild uses all current properties, so the latest record reflects
 * every value received so far.
 */
using System;
using System.Text;

namespace CYMENIA.IO.Devices.DeviceServices.DeviceInformation
{
    /// <summary>
    /// Reads the system ID, model, serial and manufacturer strings, the firmware, hardware and
    /// software revision strings, plus battery level, and publishes a record once every present
    /// identity field is filled.
    /// </summary>
    public class DeviceInformationHandler : BaseBluetoothHandler<BaseDeviceServiceSettings>
    {
        public DeviceInformationHandler(IBluetoothDevice device, Bluetooth.IBluetoothService serviceInstance) 
            : base( "Device Information", device, serviceInstance, true, 
                Bluetooth.BluetoothCharacteristicType.BatteryLevel,
                Bluetooth.BluetoothCharacteristicType.SystemID,
                Bluetooth.BluetoothCharacteristicType.ModelNumberString,
                Bluetooth.BluetoothCharacteristicType.SerialNumberString,
                Bluetooth.BluetoothCharacteristicType.ManufacturerNameString,
                Bluetooth.BluetoothCharacteristicType.FirmwareRevisionString,
                Bluetooth.BluetoothCharacteristicType.HardwareRevisionString,
                Bluetooth.BluetoothCharacteristicType.SoftwareRevisionString)
        {
            // Every field starts empty, so a record built before a value has been read carries ""
            // for it rather than null.
            SystemID = string.Empty;
            ModelNumber = string.Empty;
            SerialNumber = string.Empty;
            ManufacturerName = string.Empty;
            FirmwareRevision = string.Empty;
            HardwareRevision = string.Empty;
            SoftwareRevision = string.Empty;
        }

        /// <summary>
        /// Always enabled; assignments are ignored.
        /// </summary>
        public override bool Enabled
        {
            get { return true; }
            set { }
        }
        public override Common.Data.MeasurementType[] MeasurementTypes
        {
            get { return new Common.Data.MeasurementType[0]; }
        }

        public string SystemID { get; private set; }
        public string ModelNumber { get; private set; }
        public string SerialNumber { get; private set; }
        public string ManufacturerName { get; private set; }
        public string FirmwareRevision { get; private set; }
        public string HardwareRevision { get; private set; }
        public string SoftwareRevision { get; private set; }

        /// <summary>
        /// Null until the first identity or revision value arrives, then replaced on each one
        /// whether valid or not.
        /// </summary>
        public DeviceInformationRecord DeviceInformation { get; private set; }

        protected override void OnHandleValue(Bluetooth.BluetoothCharacteristicType dataType, byte[] data)
        {
            switch (dataType)
            {
                case Bluetooth.BluetoothCharacteristicType.SystemID:
                    // BitConverter.ToString gives dash-separated hex pairs, so bytes {0x01, 0xAB,
                    // 0x0C} become "01AB0C" once the dashes are removed.
                    SystemID = data == null ? "" : BitConverter.ToString(data).Replace("-", string.Empty);
                    UpdateDeviceInformation();
                    break;

                case Bluetooth.BluetoothCharacteristicType.ModelNumberString:
                    // The whole array is decoded as UTF-8; a null value sets the field to empty,
                    // which makes the record invalid again if the service has this characteristic.
                    ModelNumber = data == null ? "" : Encoding.UTF8.GetString(data, 0, data.Length);
                    UpdateDeviceInformation();
                    break;

                case Bluetooth.BluetoothCharacteristicType.SerialNumberString:
                    SerialNumber = data == null ? "" : Encoding.UTF8.GetString(data, 0, data.Length);
                    UpdateDeviceInformation();
                    break;

                case Bluetooth.BluetoothCharacteristicType.ManufacturerNameString:
                    ManufacturerName = data == null ? "" : Encoding.UTF8.GetString(data, 0, data.Length);
                    UpdateDeviceInformation();
                    break;

                case Bluetooth.BluetoothCharacteristicType.BatteryLevel:
                    {
                        // Only the first byte is used, and a battery value does not rebuild the
                        // record.
                        if (data != null && data.Length > 0)
                        {
                            Device.BatteryInformation.Level = data[0];
                        }
                    }
                    break;

                case Bluetooth.BluetoothCharacteristicType.FirmwareRevisionString:
                    // Revision strings rebuild the record but take no part in the validity check.
                    FirmwareRevision = data == null ? "" : Encoding.UTF8.GetString(data, 0, data.Length);
                    UpdateDeviceInformation();
                    break;
                case Bluetooth.BluetoothCharacteristicType.HardwareRevisionString:
                    HardwareRevision = data == null ? "" : Encoding.UTF8.GetString(data, 0, data.Length);
                    UpdateDeviceInformation();
                    break;
                case Bluetooth.BluetoothCharacteristicType.SoftwareRevisionString:
                    SoftwareRevision = data == null ? "" : Encoding.UTF8.GetString(data, 0, data.Length);
                    UpdateDeviceInformation();
                    break;
            }
        }

        private void UpdateDeviceInformation()
        {
            var isValid = true;

            // A field is required only when the service lists its characteristic, so a service
            // without a serial number characteristic can still yield a valid record with
            // SerialNumber empty.
            if ( BluetoothService.HasCharacteristics( Bluetooth.BluetoothHelper.GetBluetoothUniveralUniqueIdentifier( Bluetooth.BluetoothCharacteristicType.SystemID ) ) )
            {
                isValid = isValid && !string.IsNullOrWhiteSpace( SystemID );
            }
            if ( BluetoothService.HasCharacteristics( Bluetooth.BluetoothHelper.GetBluetoothUniveralUniqueIdentifier( Bluetooth.BluetoothCharacteristicType.ModelNumberString ) ) )
            {
                isValid = isValid && !string.IsNullOrWhiteSpace( ModelNumber );
            }
            if ( BluetoothService.HasCharacteristics( Bluetooth.BluetoothHelper.GetBluetoothUniveralUniqueIdentifier( Bluetooth.BluetoothCharacteristicType.SerialNumberString ) ) )
            {
                isValid = isValid && !string.IsNullOrWhiteSpace( SerialNumber );
            }
            if ( BluetoothService.HasCharacteristics( Bluetooth.BluetoothHelper.GetBluetoothUniveralUniqueIdentifier( Bluetooth.BluetoothCharacteristicType.ManufacturerNameString ) ) )
            {
                isValid = isValid && !string.IsNullOrWhiteSpace( ManufacturerName );
            }

            // The record is stored even when invalid, so readers must look at its validity flag
            // rather than at its presence.
            DeviceInformation = new DeviceInformationRecord( SystemID, ModelNumber, SerialNumber, ManufacturerName, isValid, FirmwareRevision, HardwareRevision, SoftwareRevision );

            // Fires on every call that finds the required fields filled, not just the first: with
            // model and serial present, a model value alone gives no notice, the serial value then
            // notifies, and a later firmware revision notifies again.
            if ( isValid )
            {
                Device.NotifyDeviceInformationUpdated();
            }
        }
    }
}
