namespace CYMENIA.Common.Data
{
    /// <summary>
    /// Various device types which a user may connect to the system.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// A device type which does not fall into any other category.
        /// </summary>
        Unknown,
        /// <summary>
        /// The PeldeTix unit.
        /// </summary>
        PeldeTixUnit,
        /// <summary>
        /// A heart rate monitor, e.g. Polar H10, via BLE or ANT+.
        /// </summary>
        HeartRateMonitor,
        /// <summary>
        /// A speed & cadence sensor, e.g. SpeedPlay, via BLE or ANT+.
        /// </summary>
        SpeedCadenceUnit,
        /// <summary>
        /// A cycling power device, e.g. FE-C trainer, via BLE or ANT+.
        /// </summary>
        CyclingPowerUnit,
        /// <summary>
        /// The Moxy.
        /// </summary>
        MoxyUnit,
        /// <summary>
        /// The GPS or geo-locators, e.g. as exposed through the MacBook's Core Location.
        /// </summary>
        GeoLocation,
        /// <summary>
        /// A generic GATT device type.
        /// </summary>
        Generic,
        /// <summary>
        /// The PeldeTix unit, in update mode.
        /// </summary>
        PeldeTixDeviceFirmwareUpdate,
        /// <summary>
        /// A pulse oximeter device.
        /// </summary>
        PulseOximeter,
        /// <summary>
        /// A thermometer device.
        /// </summary>
        ThermometerUnit,
        /// <summary>
        /// A fitness machine, e.g. the FTMS standard referenced from Bluetooth.org.
        /// </summary>
        FitnessMachine,
        /// <summary>
        /// Device used to log sport timer data.
        /// </summary>
        Sportamon,
        /// <summary>
        /// Members carry no explicit values, so each number comes from its position: Unknown is 0
        /// and this one is 13. Inserting a member above this line shifts every later number and
        /// changes the meaning of any value already stored as an integer.
        /// </summary>
        COREBody,
    }
}
