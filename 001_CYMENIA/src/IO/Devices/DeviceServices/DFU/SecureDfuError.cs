namespace CYMENIA.IO.Devices.DeviceServices.DFU
{
    /// <summary>
    /// Maps DFU error codes to text. Each parser expects the raw code with a category flag OR-ed
    /// in: 0x0200 for responses, 0x0400 for extended errors and 0x0800 for buttonless errors.
    /// </summary>
    public static class SecureDfuError
    {
        /// <summary>
        /// Response codes; they are combined with 0x0200 before lookup in parse.
        /// </summary>
        public const int SUCCESS = 0x01;
        public const int OP_CODE_NOT_SUPPORTED = 0x02;
        public const int INVALID_PARAM = 0x03;
        public const int INSUFFICIENT_RESOURCES = 0x04;
        public const int INVALID_OBJECT = 0x05;
        public const int UNSUPPORTED_TYPE = 0x07;
        public const int OPERATION_NOT_PERMITTED = 0x08;
        public const int OPERATION_FAILED = 0x0A;
        public const int EXTENDED_ERROR = 0x0B;

        /// <summary>
        /// Extended error codes; they are combined with 0x0400 before lookup in parseExtendedError.
        /// </summary>
        public const int EXT_ERROR_WRONG_COMMAND_FORMAT = 0x02;
        public const int EXT_ERROR_UNKNOWN_COMMAND = 0x03;
        /// <summary>
        /// The Init command is invalid. The Init Packet either has an invalid update type or it
        /// is missing required parameters for the specific update type (for example, in a SoftDevice update, the SoftDevice size is missing).
        /// </summary>
        public const int EXT_ERROR_INIT_COMMAND_INVALID = 0x04;
        /// <summary>
        /// The firmware version check failed. The chosen firmware version is lower than
        /// the one already presents on the device.
        /// </summary>
        public const int EXT_ERROR_FW_VERSION_FAILURE = 0x05;
        /// <summary>
        /// The hardware version check failed. The hardware version defined in the Init
        /// command is not compatible with the hardware revision of the device.
        /// </summary>
        public const int EXT_ERROR_HW_VERSION_FAILURE = 0x06;
        /// <summary>
        /// The SoftDevice version check failed. The SoftDevice running on the device is not
        /// compatible with the SoftDevice version defined in the Init command.
        /// </summary>
        public const int EXT_ERROR_SD_VERSION_FAILURE = 0x07;
        /// <summary>
        /// The signature is missing. The Init command field included a signature type but not the signature,
        /// or the opposite: the signature was present but not the signature type.
        /// </summary>
        public const int EXT_ERROR_SIGNATURE_MISSING = 0x08;
        /// <summary>
        /// The hash type is not supported. The Init command field included a hash type that is not supported.
        /// </summary>
        public const int EXT_ERROR_WRONG_HASH_TYPE = 0x09;
        /// <summary>
        /// The hash of the received firmware did not match the expected hash.
        /// </summary>
        public const int EXT_ERROR_HASH_FAILED = 0x0A;
        /// <summary>
        /// This signature type is not supported. The Init command field included a signature type that is not supported.
        /// </summary>
        public const int EXT_ERROR_WRONG_SIGNATURE_TYPE = 0x0B;
        /// <summary>
        /// The verification of the signature failed.
        /// </summary>
        public const int EXT_ERROR_VERIFICATION_FAILED = 0x0C;
        /// <summary>
        /// The available memory on the device is insufficient to hold the firmware.
        /// </summary>
        public const int EXT_ERROR_INSUFFICIENT_SPACE = 0x0D;

        // Buttonless error codes
        public const int BUTTONLESS_ERROR_OP_CODE_NOT_SUPPORTED = 0x0002;
        /// <summary>
        /// Buttonless codes are combined with 0x0800 before lookup in parseButtonlessError.
        /// </summary>
        public const int BUTTONLESS_ERROR_OPERATION_FAILED = 0x0004; // Failed to enter bootloader

        /// <summary>
        /// Takes the flagged value; e.g. INVALID_PARAM arrives as 0x0203. A bare 0x03 falls to the
        /// default and prints as "UNKNOWN (3)" in decimal.
        /// </summary>
        public static string parse(int error)
        {
            switch (error)
            {
                case 0x0200 | OP_CODE_NOT_SUPPORTED:
                    return "OP CODE NOT SUPPORTED";
                case 0x0200 | INVALID_PARAM:
                    return "INVALID PARAM";
                case 0x0200 | INSUFFICIENT_RESOURCES:
                    return "INSUFFICIENT RESOURCES";
                case 0x0200 | INVALID_OBJECT:
                    return "INVALID OBJECT";
                case 0x0200 | UNSUPPORTED_TYPE:
                    return "UNSUPPORTED TYPE";
                case 0x0200 | OPERATION_NOT_PERMITTED:
                    return "OPERATION NOT PERMITTED";
                case 0x0200 | OPERATION_FAILED:
                    return "OPERATION FAILED";
                case 0x0200 | EXTENDED_ERROR:
                    return "EXTENDED ERROR";
                default:
                    return "UNKNOWN (" + error + ")";
            }
        }

        /// <summary>
        /// Takes the flagged value; e.g. 0x0405 gives "FW version failure". Any unlisted value,
        /// including an unflagged one, yields "Reserved for future use".
        /// </summary>
        public static string parseExtendedError(int error)
        {
            switch (error)
            {
                case 0x0400 | EXT_ERROR_WRONG_COMMAND_FORMAT:
                    return "Wrong command format";
                case 0x0400 | EXT_ERROR_UNKNOWN_COMMAND:
                    return "Unknown command";
                case 0x0400 | EXT_ERROR_INIT_COMMAND_INVALID:
                    return "Init command invalid";
                case 0x0400 | EXT_ERROR_FW_VERSION_FAILURE:
                    return "FW version failure";
                case 0x0400 | EXT_ERROR_HW_VERSION_FAILURE:
                    return "HW version failure";
                case 0x0400 | EXT_ERROR_SD_VERSION_FAILURE:
                    return "SD version failure";
                case 0x0400 | EXT_ERROR_SIGNATURE_MISSING:
                    // This code is EXT_ERROR_SIGNATURE_MISSING; its text differs from the
                    // constant's name.
                    return "Signature mismatch";
                case 0x0400 | EXT_ERROR_WRONG_HASH_TYPE:
                    return "Wrong hash type";
                case 0x0400 | EXT_ERROR_HASH_FAILED:
                    return "Hash failed";
                case 0x0400 | EXT_ERROR_WRONG_SIGNATURE_TYPE:
                    return "Wrong signature type";
                case 0x0400 | EXT_ERROR_VERIFICATION_FAILED:
                    return "Verification failed";
                case 0x0400 | EXT_ERROR_INSUFFICIENT_SPACE:
                    return "Insufficient space";
                default:
                    return "Reserved for future use";
            }
        }

        /// <summary>
        /// Takes the flagged value; e.g. 0x0804 gives "OPERATION FAILED".
        /// </summary>
        public static string parseButtonlessError(int error)
        {
            switch (error)
            {
                case 0x0800 | BUTTONLESS_ERROR_OP_CODE_NOT_SUPPORTED:
                    return "OP CODE NOT SUPPORTED";
                case 0x0800 | BUTTONLESS_ERROR_OPERATION_FAILED:
                    return "OPERATION FAILED";
                default:
                    return "UNKNOWN (" + error + ")";
            }
        }
    }
}
