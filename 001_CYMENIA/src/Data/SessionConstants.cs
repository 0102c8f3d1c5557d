/*
 * Fixed limits and timing values for recording sessions: a cap on note length, the minimum gap
 * between measurements, timeouts for inactivity, disconnected devices and in-progress saves, a
 * 24-hour ceiling on session length, and refresh rates. The TimeSpan values are static readonly
 * rather than const because C# does not allow a TimeSpan constant.
 */
using System;
using CYMENIA.Data.SessionMarks;

namespace CYMENIA.Data
{
    public static class SessionConstants
    {
        public const int NotesMaxLength = 250;
        public static readonly TimeSpan MEASUREMENT_MINIMUM_TIME_INTERVAL = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan InactivityPauseInterval = TimeSpan.FromMinutes(4);
        public static readonly TimeSpan DisconnectedDeviceScanTimeout = TimeSpan.FromMinutes(4);
        public static readonly TimeSpan DisconnectedDeviceScanDelay = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan DisconnectedDeviceForgetTimeout = TimeSpan.FromMinutes(20);
        public static readonly TimeSpan InprogressSaveTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Background saves get 80 seconds against 30 seconds for foreground saves.
        /// </summary>
        public static readonly TimeSpan InprogressBackgroundSaveTimeout = TimeSpan.FromSeconds(80);
        public static readonly TimeSpan MAXIMUM_SESSION_TIME = TimeSpan.FromHours(24);
        public static readonly TimeSpan ELAPSED_UPDATE_FREQUENCY = TimeSpan.FromMilliseconds(100);
        public static readonly TimeSpan DATA_UPDATE_FREQUENCY = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Background elapsed updates run every 200 ms, half the foreground rate; data updates stay
        /// at 1000 ms in both.
        /// </summary>
        public static readonly TimeSpan ELAPSED_UPDATE_FREQUENCY_BACKGROUND = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan DATA_UPDATE_FREQUENCY_BACKGROUND = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Shortest interval between two checks of the analyzer's user piece while recording.
        /// </summary>
        public static readonly TimeSpan USER_PIECE_VALIDATION_TIMEOUT = TimeSpan.FromMinutes(1);
    }
}
