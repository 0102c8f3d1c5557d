/*
 * Turns platform location updates into Distance, Elevation, Longitude and Latitude measurements
 * for a device. CheckLocationAvailable takes a one-off fix and records whether always-on location
 * permission was granted. StartRecordingAsync uses that permission to allow background updates,
 * subscribes to position events and starts a 20-second inactivity timer. Each position goes
 * through HandlePositionUpdate, which adds distance only for accurate fixes that moved far enough
 * from an anchor position and keeps elevation steady against the last value. The timer re-raises
 * the latest values whenever no position has been handled for 20 seconds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using CYMENIA.Common;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Threading;
using CYMENIA.Util;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using Xamarin.Essentials;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    public class GeoLocationHandler : BaseHandler<GeoLocationSettings>
    {
        static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds ( 7 );
        /// <summary>
        /// Fourteen seconds, which bounds both the semaphore wait and the cancellation of a one-off
        /// fix.
        /// </summary>
        static readonly TimeSpan DOUBLE_TIMEOUT = TimeSpan.FromSeconds ( TIMEOUT.TotalSeconds * 2 );

        static readonly TimeSpan InactivityCheckInterval = TimeSpan.FromSeconds( 20 );

        /// <summary>
        /// Static, so one-off position requests are serialized across all handler instances.
        /// </summary>
        static SemaphoreSlim _sync = new SemaphoreSlim ( 1,1 );

        /// <summary>
        /// Set when listening starts and after each handled position; CheckTimeoutOfValues measures
        /// inactivity from it.
        /// </summary>
        DateTime LastDataUpdate;

        /// <summary>
        /// Anchor for distance. It is replaced only by an accurate fix that improves on an
        /// inaccurate anchor, or by a fix that moved past the threshold, and StopRecordingAsync
        /// clears it.
        /// </summary>
        Position _geoPosition;
        /// <summary>
        /// Set by CheckLocationAvailable from LocationAlways permission and used as the listener's
        /// background flag.
        /// </summary>
        bool _locationAlwaysMode;

        private IGeolocator _geoLocation;

        /// <summary>
        /// Last position handled, accurate or not; its coordinates are reported when a fix does not
        /// count as movement.
        /// </summary>
        Position lastPos;

        public GeoLocationHandler ( IDevice device ) : base ( "GeoLocation", device ) 
        {
            _geoLocation = CrossGeolocator.Current;
        }

        public override MeasurementType [] MeasurementTypes 
        { 
            get
            {
                return new[] { 
                                MeasurementType.Distance, 
                                MeasurementType.Elevation, 
                                MeasurementType.Longitude, 
                                MeasurementType.Latitude 
                             };
            }
        }

        /// <summary>
        /// Returns false when the plugin is unsupported on this platform, and otherwise whether
        /// geolocation is currently available.
        /// </summary>
        public static bool IsLocationAvailable ()
        {
            if ( !CrossGeolocator.IsSupported )
            {
                return false;
            }

            return CrossGeolocator.Current.IsGeolocationAvailable;
        }

        /// <summary>
        /// Applies the accuracy and movement settings, re-subscribes the handlers and restarts
        /// listening with a 20-second interval. A GeolocationException while background mode is on
        /// turns background mode off and retries once; the retry runs with the flag false, so it
        /// cannot recurse further. Other exceptions propagate to the caller.
        /// </summary>
        public override async Task<bool> StartRecordingAsync ()
        {
            bool success = false;

            try
            {

                if ( IsLocationAvailable () )
                {
                    _geoLocation.DesiredAccuracy = Device.GetSettings<GeoLocationSettings> ().DistanceAccuracy;
                    // Removing the handlers before adding them keeps repeated starts from
                    // attaching each handler twice.
                    _geoLocation.PositionChanged -= Locator_PositionChanged;
                    _geoLocation.PositionError -= Locator_PositionError;
                    _geoLocation.PositionChanged += Locator_PositionChanged;
                    _geoLocation.PositionError += Locator_PositionError;

                    ListenerSettings ls = new ListenerSettings ();

                    ls.ActivityType = Plugin.Geolocator.Abstractions.ActivityType.Fitness;
                    ls.AllowBackgroundUpdates = _locationAlwaysMode;
                    ls.DeferralDistanceMeters = Device.GetSettings<GeoLocationSettings> ().DistanceMovement;
                    ls.DeferLocationUpdates = true;

                    // A running listener is stopped first, so listening restarts with these
                    // settings.
                    if ( _geoLocation.IsListening )
                    {
                        await _geoLocation.StopListeningAsync ();
                    }

                    success = await _geoLocation.StartListeningAsync ( TimeSpan.FromSeconds ( 20 ),
                                                                       Device.GetSettings<GeoLocationSettings> ().DistanceMovement,
                                                                       false,
                                                                       ls );

                    LastDataUpdate = DateTime.Now;

                    // The timer keeps firing while CheckTimeoutOfValues returns true.
                    Xamarin.Forms.Device.StartTimer ( InactivityCheckInterval, CheckTimeoutOfValues );

                }
            }
            catch ( GeolocationException m )
            {
                Log.Warning ( $"GeolocationException: {m.Message}" );

                if ( _locationAlwaysMode )
                {
                    _locationAlwaysMode = false;
                    return await StartRecordingAsync ();
                }
            }

            return success;
        }

        /// <summary>
        /// Returns true without touching the locator when location is unavailable. Clearing the
        /// anchor makes the next accurate fix the starting point for distance.
        /// </summary>
        public override async Task<bool> StopRecordingAsync ()
        {
            bool b = true;

            if ( IsLocationAvailable () )
            {
                b = await _geoLocation.StopListeningAsync ();
                _geoLocation.PositionChanged -= Locator_PositionChanged;
                _geoLocation.PositionError -= Locator_PositionError;
            }

            _geoPosition = null;

            return b;
        }

        /// <summary>
        /// Takes one fix with an accuracy of 10, a seven-second timeout and cancellation after 14
        /// seconds, passes it through HandlePositionUpdate, and records the LocationAlways
        /// permission. Any exception returns false and leaves _locationAlwaysMode unchanged. The
        /// accuracy of 10 stays on the locator until StartRecordingAsync applies the configured
        /// value.
        /// </summary>
        public async Task<bool> CheckLocationAvailable ()
        {
            if ( IsLocationAvailable () )
            {
                await _sync.WaitAsync ( DOUBLE_TIMEOUT );

                try
                {

                    _geoLocation.DesiredAccuracy = 10;

                    var cts = new System.Threading.CancellationTokenSource ();
                    cts.CancelAfter ( DOUBLE_TIMEOUT );
                    
                    // The fix becomes the anchor before HandlePositionUpdate runs, so its distance
                    // from the anchor is zero and it adds no distance.
                    _geoPosition = await _geoLocation.GetPositionAsync ( TIMEOUT, cts.Token, false );

                    HandlePositionUpdate ( _geoPosition );

                    var pstate = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

                    if (pstate == PermissionStatus.Granted) 
                    {
                        _locationAlwaysMode = true;
                    }
                    else 
                    {
                        _locationAlwaysMode = false;
                    }

                    return true;
                }
                catch ( Exception )
                {
                    return false;
                }
                finally
                {
                    _sync.Release ();
                }

            }

            return false;
        }

        void Locator_PositionError ( object sender, PositionErrorEventArgs e )
        {
            Log.Error ( $"GeoLocation: error {e.Error.ToString ()}" );
        }

        void Locator_PositionChanged ( object sender, PositionEventArgs e )
        {
            // Events without a position are dropped.
            if ( e.Position != null )
            {
                HandlePositionUpdate ( e.Position );
            }
        }

        /// <summary>
        /// Returns false to stop the timer when the handler is disposed, listening never started,
        /// or no session is recording. After 20 seconds without a handled position, it re-raises
        /// the device's latest values; LastDataUpdate is not changed here, so this repeats on every
        /// tick until a position arrives.
        /// </summary>
        bool CheckTimeoutOfValues ()
        {
            if ( IsDisposed || LastDataUpdate == default ( DateTime ) )
            {
                return false;
            }

            bool isRunning = CurrentSession != null && CurrentSession.IsRecording;

            if ( !isRunning )
            {
                return false;
            }

            if ( DateTime.Now - LastDataUpdate > InactivityCheckInterval )
            {
                MeasurementValue v = Device.GetMostRecentData ( MeasurementIdentifier.Create ( MeasurementType.Distance ) );

                if ( v != null )
                {
                    RaiseMeasurementReceived ( MeasurementType.Distance, v.Value );
                }

                v = Device.GetMostRecentData ( MeasurementIdentifier.Create ( MeasurementType.Elevation ) );

                if ( v != null )
                {
                    RaiseMeasurementReceived ( MeasurementType.Elevation, v.Value );
                }

                v = Device.GetMostRecentData ( MeasurementIdentifier.Create ( MeasurementType.Longitude ) );

                if ( v != null )
                {
                    RaiseMeasurementReceived ( MeasurementType.Longitude, v.Value );
                }

                v = Device.GetMostRecentData ( MeasurementIdentifier.Create ( MeasurementType.Latitude ) );

                if ( v != null )
                {
                    RaiseMeasurementReceived ( MeasurementType.Latitude, v.Value );
                }
            }

            return true;
        }

        void HandlePositionUpdate ( Position pos )
        {
            if ( pos == null )
            {
                return;
            }

            GeoLocationSettings s = Device.GetSettings<GeoLocationSettings> ();

            float accuracy = s.DistanceAccuracy;
            float movement = s.DistanceMovement;
            float elevAccuracy = s.ElevationAccuracy;

            float distanceValue = 0;
            float elevationValue = 0;
            float longitudeValue = 0;
            float latitudeValue = 0;

            float dist = 0;

            // Running distance total in kilometres, starting from the device's latest value; a
            // missing or non-positive value starts it at 0.
            MeasurementValue d = Device.GetMostRecentData ( MeasurementIdentifier.Create ( MeasurementType.Distance ) );

            if ( d != null && d.Value > 0 )
            {
                dist = d.Value;
            }

            // With an accuracy setting of 10, an anchor with accuracy 15 is replaced by a fix with
            // accuracy 8, but a fix with accuracy 12 replaces nothing.
            if ( _geoPosition == null || ( _geoPosition != null && _geoPosition.Accuracy >= accuracy ) )
            {
                if ( pos.Accuracy <= accuracy )
                {
                    _geoPosition = pos;
                }
            }

            // Both the anchor and the fix must meet the accuracy setting; otherwise the step stays
            // 0 and no movement counts.
            if ( _geoPosition != null && _geoPosition.Accuracy <= accuracy && pos.Accuracy <= accuracy )
            {
                var newDist = GeolocatorUtils.CalculateDistance ( pos, _geoPosition, GeolocatorUtils.DistanceUnits.Kilometers );

                distanceValue = ( float ) newDist;
            }

            // The threshold is the larger of the movement setting and 1.25 times the fix's
            // accuracy, in metres converted to kilometres. For example, with movement 5 m and
            // accuracy 8 m the threshold is 10 m, so a 12 m step is added and the fix becomes the
            // anchor.
            if ( distanceValue > MeasurementUnitConverter.Meter.ToKilometers ( Math.Max ( movement, ( float ) pos.Accuracy * 1.25f ) ) )
            {
                _geoPosition = pos;
                dist = dist + distanceValue;
                longitudeValue = ( float ) pos.Longitude;
                latitudeValue = ( float ) pos.Latitude;
            }
            else 
            {
                // Without movement, the previous fix's coordinates are reported; on the very first
                // fix they stay 0.
                if (lastPos != null) 
                {
                    longitudeValue = ( float ) lastPos.Longitude;
                    latitudeValue = ( float ) lastPos.Latitude;
                }
            }

            // The elevation is compared with the device's latest value. With an altitude accuracy
            // of 6 m, a previous value of 100 m and a new altitude of 102 m, the difference is
            // within 3 m, so 100 is kept. With no positive previous value, the raw altitude is
            // used.
            d = Device.GetMostRecentData ( MeasurementIdentifier.Create ( MeasurementType.Elevation ) );

            if ( d != null && d.Value > 0 )
            {
                float altAccuracy = ( float ) pos.AltitudeAccuracy;

                if ( altAccuracy <= elevAccuracy )
                {
                    // there is an altitiude update, but only if the values
                    // are different apart from a certain height


                    if ( Math.Abs ( pos.Altitude - d.Value ) > altAccuracy * 0.5f )
                    {
                        elevationValue = ( float ) pos.Altitude;
                    }
                    else 
                    {
                        elevationValue = d.Value;
                    }
                }
                else
                {
                    elevationValue = d.Value;
                }
            }
            else
            {
                elevationValue = ( float ) pos.Altitude;
            }

            // All four values are raised on every call, including an unchanged distance when no
            // movement counted.
            GeoLocationData data = new GeoLocationData ( dist, elevationValue, longitudeValue, latitudeValue );

            RaiseMeasurementReceived ( MeasurementType.Distance, data.Distance );
            RaiseMeasurementReceived ( MeasurementType.Elevation, data.Elevation );
            RaiseMeasurementReceived ( MeasurementType.Longitude, data.Longitude );
            RaiseMeasurementReceived ( MeasurementType.Latitude, data.Latitude );

            // Resets the reference time the inactivity timer measures from.
            LastDataUpdate = DateTime.Now;

            lastPos = pos;
        }
    }
}
