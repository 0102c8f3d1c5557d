/*
 * Parses a fitness machine control point response from three bytes read in sequence: a response
 * marker, the request code it answers, and the result.
 */
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    internal class FitnessMachineControlResponse
    {
        public FitnessMachineControlResponse(FitnessMachineControlCode code, FitnessMachineControlResponseResult result)
        {
            RequestCode = code;
            Result = result;
        }

        public FitnessMachineControlCode RequestCode { get; }
        public FitnessMachineControlResponseResult Result { get; }

        public static FitnessMachineControlResponse Parse(byte[] bytes)
        {
            var data = new BitConverterBuffer(bytes, 0, "FitnessMachineControlResponse");
            var c1 = data.ToByte();
            // A first byte other than 0x80 is not read as a response, so the method returns
            // ResponseCode with a Reserved result and reads no further bytes.
            if (c1 != 0x80)
            {
                return new FitnessMachineControlResponse(FitnessMachineControlCode.ResponseCode, FitnessMachineControlResponseResult.Reserved);
            }

            // Both bytes are cast to the enums without a range check, so undefined values pass
            // through as plain numbers.
            var c = (FitnessMachineControlCode)(data.ToByte());
            var r = (FitnessMachineControlResponseResult)(data.ToByte());
            return new FitnessMachineControlResponse(c, r);
        }
    }

}
