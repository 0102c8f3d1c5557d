/*
 * Adapts the process-wide Plugin.Geolocator instance to the app's IGeoLocationService. Plugin
 * events are re-raised with this object as sender. Positions are copied into GeoPosition, and
 * plugin errors are reduced to the app's two error values. Accuracy and listener options pass
 * straight through to the plugin. The always-location check reads Android's permission state
 * directly instead of going through the plugin.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using Manifest = Android.Manifest;
using Permission = Android.Content.PM.Permission;

namespace CYMENIA.Android.Services.Geo
{
    /// <summary>
    /// The app's location service over Plugin.Geolocator: positions, events and errors are passed
    /// on in the app's own types.
    /// </summary>
    public class AndroidGeolocatorImplementation : IGeoLocationService
    {
        /// <summary>
        /// The shared CrossGeolocator instance, so DesiredAccuracy and listening state are the same
        /// for every user of it.
        /// </summary>
        private readonly IGeolocator _geolocator;

        public event EventHandler<GeoPositionErrorEventArgs> PositionError;
        public event EventHandler<GeoPositionEventArgs> PositionChanged;

        public AndroidGeolocatorImplementation()
        {
            _geolocator = CrossGeolocator.Current;
            // This class never detaches these handlers, so every instance forwards events from the
            // shared geolocator for as long as it lives.
            _geolocator.PositionChanged += (sender, e) => PositionChanged?.Invoke(this, new GeoPositionEventArgs(ToGeoPosition(e.Position)));
            _geolocator.PositionError += (sender, e) => PositionError?.Invoke(this, new GeoPositionErrorEventArgs(ToGeolocationError(e.Error)));
        }

        public double DesiredAccuracy
        {
            get => _geolocator.DesiredAccuracy;
            set => _geolocator.DesiredAccuracy = value;
        }

        public bool IsSupported => CrossGeolocator.IsSupported;

        /// <summary>
        /// False when location is unavailable or when it is turned off; both must hold.
        /// </summary>
        public bool IsGeolocationAvailable => _geolocator.IsGeolocationAvailable && _geolocator.IsGeolocationEnabled;

        public bool IsListening => _geolocator.IsListening;

        /// <summary>
        /// Location "always" on Android: fine location, and from Android 10 on also background
        /// location.
        /// </summary>
        public Task<bool> IsLocationAlwaysGrantedAsync()
        {
            var context = CrossCurrentActivity.Current.AppContext;
            if (context == null)
            {
                // Without an app context the answer is false rather than an exception.
                return Task.FromResult(false);
            }
            var granted = ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessFineLocation) == Permission.Granted;
            // Below Android 10 (API level Q) fine location is enough. The background check runs
            // only when fine location is already granted, so a missing fine permission stays
            // false.
            if (granted && (int)global::Android.OS.Build.VERSION.SdkInt >= (int)global::Android.OS.BuildVersionCodes.Q)
            {
                granted = ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessBackgroundLocation) == Permission.Granted;
            }
            return Task.FromResult(granted);
        }

        public async Task<GeoPosition> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            try
            {
                var position = await _geolocator.GetPositionAsync(timeout, token, includeHeading);
                // A null position from the plugin is passed on as null.
                return position == null ? null : ToGeoPosition(position);
            }
            catch (Plugin.Geolocator.Abstractions.GeolocationException ex)
            {
                // Only plugin geolocation errors are translated, keeping the original as inner
                // exception; any other exception passes through unchanged.
                throw new CYMENIA.IO.Devices.DeviceServices.Geo.GeolocationException(ToGeolocationError(ex.Error), ex);
            }
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, GeoListenerSettings listenerSettings = null)
        {
            // Without app listener settings the plugin receives null.
            ListenerSettings settings = null;
            if (listenerSettings != null)
            {
                settings = new ListenerSettings
                {
                    AllowBackgroundUpdates = listenerSettings.AllowBackgroundUpdates,
                    ListenForSignificantChanges = listenerSettings.ListenForSignificantChanges,
                    DeferLocationUpdates = listenerSettings.DeferLocationUpdates,
                    PauseLocationUpdatesAutomatically = listenerSettings.PauseLocationUpdatesAutomatically,
                    DeferralDistanceMeters = listenerSettings.DeferralDistanceMeters,
                    DeferralTime = listenerSettings.DeferralTime,
                };
            }
            return _geolocator.StartListeningAsync(minimumTime, minimumDistance, includeHeading, settings);
        }

        public Task<bool> StopListeningAsync()
        {
            return _geolocator.StopListeningAsync();
        }

        private static GeoPosition ToGeoPosition(Position position)
        {
            // Copies timestamp, coordinates, altitude, accuracies and speed field by field.
            return new GeoPosition
            {
                Timestamp = position.Timestamp,
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                Altitude = position.Altitude,
                Accuracy = position.Accuracy,
                AltitudeAccuracy = position.AltitudeAccuracy,
                Speed = position.Speed,
            };
        }

        private static CYMENIA.IO.Devices.DeviceServices.Geo.GeolocationError ToGeolocationError(Plugin.Geolocator.Abstractions.GeolocationError error)
        {
            // Unauthorized keeps its meaning; every other plugin error becomes
            // PositionUnavailable.
            return error == Plugin.Geolocator.Abstractions.GeolocationError.Unauthorized
                ? CYMENIA.IO.Devices.DeviceServices.Geo.GeolocationError.Unauthorized
                : CYMENIA.IO.Devices.DeviceServices.Geo.GeolocationError.PositionUnavailable;
        }
    }
}
