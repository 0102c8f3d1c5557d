/*
 * Pairs a numeric code with a message; OK (code 0) and FAIL (code -199) are shared static
 * instances.
 */
namespace CYMENIA.IO.Bluetooth
{
    public class BluetoothError
    {
        public BluetoothError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Compares codes only, so any error built with code 0 counts as success whatever its
        /// message.
        /// </summary>
        public bool IsSuccess => Code == OK.Code;

        public static readonly BluetoothError OK = new BluetoothError(0, string.Empty);
        public static readonly BluetoothError FAIL = new BluetoothError(-199, "unexpected failure");
    }
}
