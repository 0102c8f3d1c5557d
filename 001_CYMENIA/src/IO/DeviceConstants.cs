/*
 * Shared timing and limit values for Bluetooth device scanning, connecting, interrogation and
 * auto-connect, held as static readonly fields so every caller reads the same settings.
 */
using System;

namespace CYMENIA.IO
{
    public static class DeviceConstants
    {
        /// <summary>
        /// Time before advertisement data is considered stale and will clear.
        /// </summary>
        public static readonly TimeSpan StaleAdvertisementDataInterval = TimeSpan.FromSeconds(25.0);
        public static readonly TimeSpan DeviceConnectTimeout = TimeSpan.FromSeconds(12.0);
        public static readonly TimeSpan DeviceInterrogationTimeout = TimeSpan.FromSeconds(12.0);
        public static readonly int MinimumRssi = -98;

        /// <summary>
        /// TimeSpan.FromSeconds(1.66) comes out as 1660 milliseconds.
        /// </summary>
        public static readonly TimeSpan DeviceScanBufferInterval = TimeSpan.FromSeconds(1.66);

        public static readonly int MaxInProgressConnections = 7;

        public static readonly TimeSpan AutoConnectEvaluationTimeout = TimeSpan.FromSeconds(12.0);
    }
}
