namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Command and reply codes exchanged over the communication characteristics. The same code
    /// serves every protocol version; only the framing differs (see each parser's PrepCommand).
    /// Every code fits in one byte, because protocol 1.3 and 1.4 send the low byte only. New codes
    /// belong at the end.
    /// </summary>
    public enum PeldeTixDeviceCommandType : ushort
    {
        VM_BLE_UNKNOWN_RESPONSE = 0,
        VM_BLE_SET_STATE = 1,
        VM_BLE_GET_STATE = 2,
        VM_BLE_GET_CALIB_PROGRESS = 3,
        VM_BLE_SET_VENTURI_SIZE = 4,
        VM_BLE_GET_VENTURI_SIZE = 5,
        VM_BLE_SET_MASK_SIZE = 6,
        VM_BLE_GET_MASK_SIZE = 7,
        /// <summary>
        /// Set volume correction mode on firmware before 1.3; later firmware ignores it.
        /// </summary>
        VM_BLE_DEPRECATED_1 = 8,
        /// <summary>
        /// Get volume correction mode on firmware before 1.3.
        /// </summary>
        VM_BLE_DEPRECATED_2 = 9,
        VM_BLE_SET_AUTO_RECALIB_MODE = 10,
        VM_BLE_GET_AUTO_RECALIB_MODE = 11,
        VM_BLE_SET_IDLE_TIMEOUT_MODE = 12,
        VM_BLE_GET_IDLE_TIMEOUT_MODE = 13,
        VM_BLE_ERROR = 14,
        VM_BLE_BREATH_STATE_CHANGED = 15,
        VM_BLE_ENTER_DFU_MODE = 16,
        VM_BLE_FORCE_DIFFP_CALIB = 17,
        VM_BLE_GET_GAS_CALIBRATION_INFO = 18,
        VM_BLE_SET_SYRINGE_BREATH_COUNT = 19,
        VM_BLE_GET_SYRINGE_BREATH_COUNT = 20,
        VM_BLE_SET_SYRINGE_VOLUME = 21,
        VM_BLE_GET_SYRINGE_VOLUME = 22,
        VM_BLE_GET_SYRINGE_PROGRESS = 23,
        VM_BLE_GET_SYRINGE_FLAGS = 24,
        VM_BLE_SET_VOLUME_CALC_MODE = 25,
        VM_BLE_GET_VOLUME_CALC_MODE = 26,
        VM_BLE_SET_UTC_TIME_UPPER = 27,
        VM_BLE_SET_UTC_TIME_LOWER = 28,
        VM_BLE_GET_MEMFAULT_PACKETS = 29,
        VM_BLE_SET_MEMFAULT_PACKET_RX = 30,
        VM_BLE_GET_MEMFAULT_PACKET_RX = 31,
        VM_BLE_SET_CALIB_TANK_O2_LOWER = 32,
        VM_BLE_SET_CALIB_TANK_O2_UPPER = 33,
        VM_BLE_SET_CALIB_TANK_CO2_LOWER = 34,
        VM_BLE_SET_CALIB_TANK_CO2_UPPER = 35,
        VM_BLE_GET_CALIB_TANK_PRESSURE = 36,
        VM_BLE_GET_CALIB_TANK_STATUS = 37
    }
}
