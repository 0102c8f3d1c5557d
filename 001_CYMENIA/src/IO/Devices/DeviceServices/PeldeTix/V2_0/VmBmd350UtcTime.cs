using System;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    /// <summary>
    /// The analyzer's clock counts whole seconds since 1970-01-01 UTC in 32 bits.
    /// </summary>
    public static class VmBmd350UtcTime
    {
        /// <summary>
        /// Local times are converted to UTC first; times before 1970 give 0.
        /// </summary>
        public static uint UTCToUnix(DateTime time)
        {
            var seconds = new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();
            return (uint)Math.Max(0, Math.Min(seconds, uint.MaxValue));
        }
    }
}
