/*
 * Catalogue of known GATT services, each member carrying its identifier string;
 * BluetoothCharacteristicType refers to these members to say which service a characteristic
 * belongs to. Standard services use short four-hex-digit identifiers, and vendor services use full
 * 128-bit strings.
 */
namespace CYMENIA.IO.Bluetooth
{
    /// <summary>
    /// Bluetooth Spec: https://www.bluetooth.com/specifications/gatt/services/
    /// </summary>
    public enum BluetoothServiceType
    {
        /// <summary>
        /// Zero value and default, used by the Unknown characteristic.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("")]
        Unknown = 0,

        [BluetoothUniversalUniqueIdentifier("180A")]
        DeviceInformation,

        [BluetoothUniversalUniqueIdentifier("180F")]
        Battery,

        [BluetoothUniversalUniqueIdentifier("180D")]
        HeartRate,

        [BluetoothUniversalUniqueIdentifier("00001523-1212-EFDE-1523-785FEABCD123")]
        PeldeTix,

        [BluetoothUniversalUniqueIdentifier("1822")]
        PulseOximeter,

        [BluetoothUniversalUniqueIdentifier("1818")]
        CyclingPower,

        [BluetoothUniversalUniqueIdentifier("1814")]
        RunningSpeedAndCadence,

        [BluetoothUniversalUniqueIdentifier("1816")]
        CyclingSpeedAndCadence,

        [BluetoothUniversalUniqueIdentifier("6404D801-4CB9-11E8-B566-0800200C9A66")]
        Moxy,

        /// <summary>
        /// A short-form service identifier, yet both of its characteristics use full 128-bit
        /// identifiers.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("FE59")]
        DeviceFirmwareUpdate,

        /// <summary>
        /// Parent of the largest characteristic group, with thirteen members.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("1826")]
        FitnessMachine,

        /// <summary>
        /// ANT+ FE-C pages carried over Bluetooth.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E")]
        Trax_FE_C,

        [BluetoothUniversalUniqueIdentifier("1809")]
        HealthThermometer,

        [BluetoothUniversalUniqueIdentifier("00002100-5B1E-4347-B07C-97B514DAE121")]
        CoreBody,

        /// <summary>
        /// Last member; new services go after it to keep existing numeric values.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("7B5A0001-4E53-4D4F-8D5B-53504F52544D")]
        Sportamon
    }
}
