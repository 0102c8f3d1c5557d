/*
 * Catalogue of known GATT characteristics. Each member carries its identifier string and, through
 * a second attribute, the service it belongs to. Standard characteristics use four-hex-digit short
 * identifiers, and vendor ones use full 128-bit strings. Members after Unknown are numbered
 * implicitly in declaration order, so inserting one anywhere but the end shifts the numeric value
 * of every later member. Two members share an identifier, so telling characteristics apart takes
 * the service as well as the identifier.
 */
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
        /// Zero value, paired with the Unknown service; default(BluetoothCharacteristicType) is
        /// this member.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("")]
        [BluetoothService(BluetoothServiceType.Unknown)]
        Unknown = 0,

        /// <summary>
        /// The only member under the Battery service, and numbered 1 as the first after Unknown.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A19")]
        [BluetoothService(BluetoothServiceType.Battery)]
        BatteryLevel,

        /// <summary>
        /// First of nine DeviceInformation members, running through
        /// RegulatoryCertificationDataList.
        /// </summary>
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

        /// <summary>
        /// Declared before RegulatoryCertificationDataList, although its 2A50 identifier is higher
        /// than that member's 2A2A, so neither enum order nor identifier order can stand in for the
        /// other.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A50")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        PlugAndPlayID,

        [BluetoothUniversalUniqueIdentifier("2A2A")]
        [BluetoothService(BluetoothServiceType.DeviceInformation)]
        RegulatoryCertificationDataList,

        /// <summary>
        /// First of three HeartRate members, whose short identifiers run consecutively.
        /// </summary>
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

        /// <summary>
        /// In and Out are adjacent both in enum order and in identifier, one step apart in the
        /// first group.
        /// </summary>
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

        /// <summary>
        /// Last PeldeTix member in this block; the entries with identifiers 152A to 152C are
        /// declared further down, after the firmware-update members, so enum order and identifier
        /// order diverge for this service.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("00001529-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixEnvironment,

        /// <summary>
        /// Spot-check and continuous readings are two separate characteristics of the PulseOximeter
        /// service.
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

        /// <summary>
        /// First of four CyclingPower members, declared apart from the CyclingSpeedAndCadence pair
        /// further down.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A63")]
        [BluetoothService(BluetoothServiceType.CyclingPower)]
        CyclingPowerMeasurement,

        [BluetoothUniversalUniqueIdentifier("2A64")]
        [BluetoothService(BluetoothServiceType.CyclingPower)]
        CyclingPowerVector,

        /// <summary>
        /// Shares 2A5D with CSCSensorLocation, and only the service attribute separates them, so
        /// mapping an identifier back to a member must also consider the service.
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

        /// <summary>
        /// Same identifier as CyclingSensorLocation; its CyclingSpeedAndCadence service is what
        /// distinguishes it.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A5D")]
        [BluetoothService(BluetoothServiceType.CyclingSpeedAndCadence)]
        CSCSensorLocation,

        /// <summary>
        /// Vendor 128-bit identifier that equals the Moxy service identifier except for the last
        /// digit of the first group.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("6404D804-4CB9-11E8-B566-0800200C9A66")]
        [BluetoothService(BluetoothServiceType.Moxy)]
        SmO2Measurement,

        /// <summary>
        /// Full 128-bit identifier under a service that itself uses the short FE59 form; the
        /// control point and packet identifiers differ only in the last digit of the first group.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("8EC90001-F315-4F60-9FB8-838830DAEA50")]
        [BluetoothService(BluetoothServiceType.DeviceFirmwareUpdate)]
        DeviceFirmwareUpdateControlPoint,

        [BluetoothUniversalUniqueIdentifier("8EC90002-F315-4F60-9FB8-838830DAEA50")]
        [BluetoothService(BluetoothServiceType.DeviceFirmwareUpdate)]
        DeviceFirmwareUpdatePacket,

        /// <summary>
        /// Continues the PeldeTix identifier sequence after 1529, but because it is declared after
        /// the firmware-update entries, its enum value lies well past PeldeTixEnvironment.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("0000152A-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixGasCalbiration,

        [BluetoothUniversalUniqueIdentifier("0000152B-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        PeldeTixFlowCalbiration,

        /// <summary>
        /// Diagnostics chunks (crash reports) from the analyzer.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("0000152C-1212-EFDE-1523-785FEABCD123")]
        [BluetoothService(BluetoothServiceType.PeldeTix)]
        VO2MemfaultData,

        /// <summary>
        /// Start of the FitnessMachine block, the largest group here: thirteen members through
        /// FitnessMachineStatus, with short identifiers in ascending order.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2ACC")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        FitnessMachineFeature,

        [BluetoothUniversalUniqueIdentifier("2ACD")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        TreadmillData,

        [BluetoothUniversalUniqueIdentifier("2ACE")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        CrossTrainerData,

        [BluetoothUniversalUniqueIdentifier("2ACF")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        StepClimberData,

        [BluetoothUniversalUniqueIdentifier("2AD0")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        StairClimberData,

        [BluetoothUniversalUniqueIdentifier("2AD1")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        RowerData,

        [BluetoothUniversalUniqueIdentifier("2AD2")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        IndoorBikeData,

        [BluetoothUniversalUniqueIdentifier("2AD4")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        SupportedSpeedRange,

        [BluetoothUniversalUniqueIdentifier("2AD5")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        SupportedInclinationRange,

        [BluetoothUniversalUniqueIdentifier("2AD6")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        SupportedResistanceLevelRange,

        [BluetoothUniversalUniqueIdentifier("2AD8")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        SupportedPowerRange,

        [BluetoothUniversalUniqueIdentifier("2AD9")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        FitnessMachineControlPoint,

        [BluetoothUniversalUniqueIdentifier("2ADA")]
        [BluetoothService(BluetoothServiceType.FitnessMachine)]
        FitnessMachineStatus,

        /// <summary>
        /// Pages sent by the trainer (notify).
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E")]
        [BluetoothService(BluetoothServiceType.Trax_FE_C)]
        FE_C_TX,

        /// <summary>
        /// Pages written to the trainer.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E")]
        [BluetoothService(BluetoothServiceType.Trax_FE_C)]
        FE_C_RX,

        /// <summary>
        /// The only member under HealthThermometer, with a standard short identifier, unlike the
        /// CoreBody entry that follows.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("2A1C")]
        [BluetoothService(BluetoothServiceType.HealthThermometer)]
        TemperatureMeasurement,

        /// <summary>
        /// Vendor 128-bit identifier one above the CoreBody service's first group, the same pattern
        /// as the Moxy and Sportamon entries.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("00002101-5B1E-4347-B07C-97B514DAE121")]
        [BluetoothService(BluetoothServiceType.CoreBody)]
        CoreBodyTemperature,

        /// <summary>
        /// First of three members under the Sportamon service; their identifiers count up from the
        /// service's 7B5A0001 in the first group, while the rest of the string stays the same.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("7B5A0002-4E53-4D4F-8D5B-53504F52544D")]
        [BluetoothService(BluetoothServiceType.Sportamon)]
        SportsmanNotification,

        [BluetoothUniversalUniqueIdentifier("7B5A0003-4E53-4D4F-8D5B-53504F52544D")]
        [BluetoothService(BluetoothServiceType.Sportamon)]
        SportsmanWrite,

        /// <summary>
        /// Last member, so a characteristic added after it leaves every existing numeric value
        /// unchanged.
        /// </summary>
        [BluetoothUniversalUniqueIdentifier("7B5A0004-4E53-4D4F-8D5B-53504F52544D")]
        [BluetoothService(BluetoothServiceType.Sportamon)]
        NIRS
    }
}
