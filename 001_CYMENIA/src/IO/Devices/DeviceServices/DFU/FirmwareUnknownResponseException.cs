/*
 * Reports an unrecognised response during a firmware update, keeping the raw response bytes and
 * the expected return and op codes so Message can print them in hex.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.DFU
{
    /// <summary>
    /// Exception thrown when an unknown error response was received during the update process. 
    /// </summary>
    internal class FirmwareUnknownResponseException : FirmwareUpdateException
    {
        private static readonly char[] HEX_ARRAY = "0123456789ABCDEF".ToCharArray();

        private readonly byte[] mResponse;
        private readonly int mExpectedReturnCode;
        private readonly int mExpectedOpCode;

        public FirmwareUnknownResponseException(string message, byte[] response, int expectedReturnCode, int expectedOpCode) : base("Unexcepted response")
        {

            // A null response is stored as an empty array, so Message can always read its length.
            mResponse = response != null ? response : new byte[0];
            mExpectedReturnCode = expectedReturnCode;
            mExpectedOpCode = expectedOpCode;
        }

        public override string Message
        {
            get
            {
                // With response {0x60, 0x01, 0x05}, return code 0x60 and op code 0x20 the text
                // ends "(response: 0x600105, expected: 0x6020..)"; X2 pads to two digits but
                // prints more for values above 0xFF.
                return string.Format("{0} (response: {1}, expected: 0x{2:X2}{3:X2}..)",
                    base.Message, bytesToHex(mResponse, 0, mResponse.Length), mExpectedReturnCode, mExpectedOpCode);
            }
        }

        /// <summary>
        /// Returns an empty string for null input, a start at or past the end, or a non-positive
        /// length; otherwise the length is clamped to the bytes left, so {0x1F, 0xA0} with start 0
        /// and length 5 gives "0x1FA0".
        /// </summary>
        public static string bytesToHex(byte[] bytes, int start, int length)
        {
            if (bytes == null || bytes.Length <= start || length <= 0)
                return "";

            var count = Math.Min(length, bytes.Length - start);
            var hexChars = new char[count * 2];

            for (int j = 0; j < count; j++)
            {
                int v = bytes[start + j] & 0xFF;
                // High nibble first, then low nibble, each used as an index into the 16-character
                // table.
                hexChars[j * 2] = HEX_ARRAY[(int)((uint)v >> 4)];
                hexChars[j * 2 + 1] = HEX_ARRAY[v & 0x0F];
            }
            return "0x" + new string(hexChars);
        }
    }
}
