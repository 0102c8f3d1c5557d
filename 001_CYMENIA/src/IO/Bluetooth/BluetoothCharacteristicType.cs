namespace CYMENIA.IO.Bluetooth
{
    /// <summary>
    /// Bluetooth Spec:
    /// </summary>
    /// <remarks>
    /// https://www.bluetooth.com/specifications/gatt/characteristics/
    /// </remarks>
    public enum BluetoothCharacteristicType
    {
        /// <summary>
        /// Only Unknown is numbered explicitly and the rest count up from it. Inserting or
        /// reordering members therefore changes every later numeric value.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("")]
        [BluetoothService(BluetoothServiceType.Unknown)]
        Unknown = 0,

        /// <summary>
        /// Four-digit identifiers are short Bluetooth assigned numbers. Each entry's service
        /// attribute names the service it is found under.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A19")]
        [BluetoothService(BluetoothServiceType.Battery)]
        BatteryLevel,

        [BluetoothUniversalUniqueIdentifier("2A23")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        SystemID,

        [BluetoothUniversalUniqueIdentifier("2A24")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        ModelNumberString,

        [BluetoothUniversalUniqueIdentifier("2A25")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        SerialNumberString,

        [BluetoothUniversalUniqueIdentifier("2A26")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        FirmwareRevisionString,

        [BluetoothUniversalUniqueIdentifier("2A27")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        HardwareRevisionString,

        [BluetoothUniversalUniqueIdentifier("2A28")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        SoftwareRevisionString,

        [BluetoothUniversalUniqueIdentifier("2A29")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        ManufacturerNameString,

        [BluetoothUniversalUniqueIdentifier("2A50")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        PlugAndPlayID,

        [BluetoothUniversalUniqueIdentifier("2A2A")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        RegulatoryCertificationDataList,

        [BluetoothUniversalUniqueIdentifier("2A37")]
        [BluetoothService(BluetoothServiceType.HeartRate)]
        HeartRateMeasurement,

        [BluetoothUniversalUniqueIdentifier("2A38")]
        [BluetoothService(BluetoothServiceType.HeartRate)]
        BodySensorLocation,

        [BluetoothUniversalUniqueIdentifier("2A39")]
        [BluetoothService(BluetoothServiceType.HeartRate)]
        HeartRateControlPoint,

        /// <summary>
        /// PeldeTix entries use full 128-bit identifiers. They differ from the PeldeTix service
        /// identifier only in the first group.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("00001524-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixDataMeasurement,

        [BluetoothUniversalUniqueIdentifier("00001525-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixCommunicationIn,

        [BluetoothUniversalUniqueIdentifier("00001526-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixCommunicationOut,

        [BluetoothUniversalUniqueIdentifier("00001527-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixVentilatory,

        [BluetoothUniversalUniqueIdentifier("00001528-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixGasExchange,

        [BluetoothUniversalUniqueIdentifier("00001529-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixEnvironment,

        /// <summary>
        /// The spot-check and continuous measurements are separate characteristics under the same
        /// PulseOximeter service.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A5E")]
        [BluetoothService(BluetoothServiceType.PulseOximeter)]
        PLXSpotCheckMeasurement,

        [BluetoothUniversalUniqueIdentifier("2A5F")]
        [BluetoothService(BluetoothServiceType.PulseOximeter)]
        PLXContinuousMeasurement,

        /// <remarks>
        /// Speed and Cadence
        /// </remarks>
        [BluetoothUniversalUniqueIdentifier("2A53")]
        [BluetoothService(BluetoothServiceType.RunningSpeedAndCadence)]
        RSCMeasurement,

        [BluetoothUniversalUniqueIdentifier("2A63")]
        [BluetoothService(BluetoothServiceType.CyclingPower)]
        CyclingPowerMeasurement,

        [BluetoothUniversalUniqueIdentifier("2A64")]
        [BluetoothService(BluetoothServiceType.CyclingPower)]
        CyclingPowerVector,

        /// <summary>
        /// CyclingSensorLocation and CSCSensorLocation share 2A5D. Only the service attribute tells
        /// them apart, so the identifier alone cannot show which one is meant.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A5D")]
        [BluetoothService(BluetoothServiceType.CyclingPower)]
        CyclingSensorLocation,

        [BluetoothUniversalUniqueIdentifier("2A66")]
        [BluetoothService(BluetoothServiceType.CyclingPower)]
        CyclingPowerControlPoint,

        /// <remarks>
        /// Cycling Speed and Cadence
        /// </remarks>
        [BluetoothUniversalUniqueIdentifier("2A5B")]
        [BluetoothService(BluetoothServiceType.CyclingSpeedAndCadence)]
        CSCMeasurement,

        [BluetoothUniversalUniqueIdentifier("2A5D")]
        [BluetoothService(BluetoothServiceType.CyclingSpeedAndCadence)]
        CSCSensorLocation,

        /// <summary>
        /// This identifier differs from the Moxy service identifier only in the first group.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("6404D804-4CB9-11E8-B566-0800200C9A66")]
        [BluetoothService(BluetoothServiceType.Moxy)]
        SmO2Measurement,

        /// <summary>
        /// These two use 128-bit identifiers, although their service uses the short FE59 form.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("8EC90001-F315-4F60-9FB8-838830DAEA50")]
        [BluetoothService(BluetoothServiceType.DeviceFirmwareUpdate)]
        DeviceFirmwareUpdateControlPoint,

        [BluetoothUniversalUniqueIdentifier("8EC90002-F315-4F60-9FB8-838830DAEA50")]
        [BluetoothService(BluetoothServiceType.DeviceFirmwareUpdate)]
        DeviceFirmwareUpdatePacket
    }
}
