/*
 * Holds the byte values of the firmware-update control point protocol that
 * DeviceFirmwareUpdateHandler uses: object types, request op codes, the response marker and
 * success status, remote-error type flags, and prebuilt request frames that the handler patches in
 * place before sending.
 */
namespace CYMENIA.IO.Devices.DeviceServices.DFU
{
    public class DFU
    {
        public const int OBJECT_COMMAND = 0x01;

        public const int OBJECT_DATA = 0x02;

        public const int OP_CODE_CREATE_KEY = 0x01;

        public const int OP_CODE_PACKET_RECEIPT_NOTIF_REQ_KEY = 0x02;

        public const int OP_CODE_CALCULATE_CHECKSUM_KEY = 0x03;

        public const int OP_CODE_EXECUTE_KEY = 0x04;

        public const int OP_CODE_SELECT_OBJECT_KEY = 0x06;

        public const int OP_CODE_RESPONSE_CODE_KEY = 0x60;

        public const int DFU_STATUS_SUCCESS = 0x01;

        public const int ERROR_REMOTE_MASK = 0x2000;

        public const int ERROR_REMOTE_TYPE_LEGACY = 0x100;

        public const int ERROR_REMOTE_TYPE_SECURE = 0x200;

        public const int ERROR_REMOTE_TYPE_SECURE_EXTENDED = 0x400;

        public const int ERROR_REMOTE_TYPE_SECURE_BUTTONLESS = 0x800;

        /// <summary>
        /// Byte 1 is the object type and bytes 2 to 5 hold the object size, least significant byte
        /// first; WriteCreateRequest overwrites those bytes before each send.
        /// </summary>
        public static readonly byte[] OP_CODE_CREATE_COMMAND = { 0x01, 0x01, 0x00, 0x00, 0x00, 0x00 };

        public static readonly byte[] OP_CODE_CREATE_DATA = { 0x01, 0x02, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// SetPacketReceiptNotifications writes the interval into bytes 1 and 2.
        /// </summary>
        public static readonly byte[] OP_CODE_PACKET_RECEIPT_NOTIF_REQ = { 0x02, 0x00, 0x00 };

        public static readonly byte[] OP_CODE_CALCULATE_CHECKSUM = { 0x03 };

        public static readonly byte[] OP_CODE_EXECUTE = { 0x04 };

        /// <summary>
        /// SelectObject writes the object type into byte 1.
        /// </summary>
        public static readonly byte[] OP_CODE_SELECT_OBJECT = { 0x06, 0x00 };
    }
}
