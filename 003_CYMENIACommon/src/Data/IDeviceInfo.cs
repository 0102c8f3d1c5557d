namespace CYMENIA.Common.Data
{
    /// <summary>
    /// Generic interface for encapsulated device information, e.g from the Bluetooth Device Information service
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// Some unique identifier for this device, e.g. the Bluetooth identifier.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// The device general name, e.g. "Polar H10".
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The UUID of the system reporting this data.
        ///
        /// Corresponds to BLEHostInfo.uuid on iOS.
        /// </summary>
        string SystemID { get; }

        /// <summary>
        /// The remote device's model number.
        ///
        /// Corresponds to BLEHostInfo.modelNumber on iOS.
        /// </summary>
        string ModelNumber { get; }

        /// <summary>
        /// The remote device's serial number.
        ///
        /// Corresponds to BLEHostInfo.serialNumber on iOS.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// The remote device's manufacturer name.
        ///
        /// Corresponds to BLEHostInfo.manufacturerName on iOS.
        /// </summary>
        string ManufacturerName { get; }

        /// <summary>
        /// A human-readable, brief description of hardware versions.
        /// </summary>
        string Extra { get; }

        /// <summary>
        /// A human-readable, brief description of hardware and firmware versions.
        /// </summary>
        string UserDescription { get; }
    }
}
