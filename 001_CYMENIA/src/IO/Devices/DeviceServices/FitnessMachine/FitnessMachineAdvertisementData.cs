/*
 * Reads the head of a fitness machine advertisement payload only when at least 8 bytes are
 * present: a byte, a 16-bit machine type, another byte and a 16-bit target type, all into locals.
 * It exposes no parsed members, and null or shorter input is skipped without an exception.
 */
using System;
using CYMENIA.Common.Util;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{

    public class FitnessMachineAdvertisementData
    {
        public static FitnessMachineAdvertisementData Parse(byte[] bytes) => new FitnessMachineAdvertisementData(bytes);

        FitnessMachineAdvertisementData(byte[] bytes)
        {
            if (bytes != null && bytes.Length >= 8)
            {
                int i = 0;
                var start = bytes[i]; i++;
                var machineType = BitConverter.ToUInt16(bytes, i); i += 2;

                var second = bytes[i]; i++;
                var targetType = BitConverter.ToUInt16(bytes, i); i += 2;
            }
        }
    }

}
