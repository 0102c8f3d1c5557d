/*
 * Mutable option bag for a location listener. Unless changed, automatic pausing is on, the
 * deferral distance is 500 and the deferral time is five minutes, and every other flag is off.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    public class GeoListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public bool ShowsBackgroundLocationIndicator { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; } = true;
        public double? DeferralDistanceMeters { get; set; } = 500d;
        public TimeSpan? DeferralTime { get; set; } = TimeSpan.FromMinutes(5d);
    }
}
