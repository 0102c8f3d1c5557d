/*
 * Parses Moxy advertisement bytes in the platform's byte order: two skipped 16-bit words, then
 * SmO2 in tenths, then THb in hundredths, then an optional ASCII name. Input that is null or
 * shorter than 8 bytes yields the default value, with zero readings and a null name.
 */
using System;
using System.Text;

namespace CYMENIA.IO.Devices
{
    using Util = CYMENIA.Common.Util;

    /// <summary>
    /// Parse the manufacturing data from the Moxy advertisement packet
    /// </summary>
    public struct MoxyAdvertisementData
    {
        public float SMO2 { get; set; }
        public float THB { get; set; }
        public string DeviceName { get; set; }

        public static MoxyAdvertisementData Parse(byte[] bytes)
        {
            var data = new MoxyAdvertisementData();
            if(bytes != null && bytes.Length >= 8)
            {
                //Signature not used
                var byteIndex = 0;
                // These results are discarded; the reads only mark the two words that precede the
                // readings.
                BitConverter.ToUInt16(bytes, byteIndex);

                byteIndex += 2;
                BitConverter.ToUInt16(bytes, byteIndex);

                byteIndex += 2;
                UInt16 smO2 = BitConverter.ToUInt16(bytes, byteIndex);
                // Raw 456 becomes 45.6, then is clamped by the bounds 0.1 and 100, so raw 0 cannot
                // report 0.
                data.SMO2 = Util.MathUtil.Clamp(0.1f, (float)Math.Round(smO2 * 0.1f,2), 100f);

                byteIndex += 2;
                UInt16 thb = BitConverter.ToUInt16(bytes, byteIndex);
                // Raw 1234 becomes 12.34 before clamping by the bounds 0.01 and 3199.
                data.THB = Util.MathUtil.Clamp(0.01f, (float)Math.Round(thb / 100f,2), 3199f);

                byteIndex += 2;
                if (bytes.Length - byteIndex > 0)
                {
                    try
                    {
                        // All bytes from offset 8 onward form the name. On failure, only a warning
                        // is logged and DeviceName stays null.
                        data.DeviceName = Encoding.ASCII.GetString(bytes, byteIndex, bytes.Length - byteIndex);
                    }
                    catch(Exception ex)
                    {
                        Common.Diagnostics.Log.Warning("moxy device name parse failed. " + ex.Message);
                    }
                }
            }
            return data;
        }
    }
}
