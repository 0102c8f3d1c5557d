/*
 * Fixed sync timings: minimum delays of 10 seconds and 5 seconds, and a 16-second limit that
 * BaseRemoteEntityProvider applies to each GET and POST.
 */
using System;

namespace CYMENIA.Data.DataAccess.Sync
{
    public static class SyncConstants
    {
        public static readonly TimeSpan MINIMUM_SYNC_DELAY = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan MINIMUM_SYNC_DELAY_WIFI = TimeSpan.FromSeconds(5);

        public static readonly TimeSpan SYNC_TIMEOUT = TimeSpan.FromSeconds(16);
    }
}
