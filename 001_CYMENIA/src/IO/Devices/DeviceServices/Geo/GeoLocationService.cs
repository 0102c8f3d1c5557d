/*
 * Contract for a location service that gives one-shot reads through GetPositionAsync and
 * continuous PositionChanged events between StartListeningAsync and StopListeningAsync, with
 * failures raised through PositionError.
 */
using System;
using System.Threading.Tasks;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public interface IGeoLocationService
    {
        event EventHandler<GeoPositionErrorEventArgs> PositionError;
        event EventHandler<GeoPositionEventArgs> PositionChanged;

        double DesiredAccuracy { get; set; }
        bool IsSupported { get; }
        bool IsGeolocationAvailable { get; }
        bool IsListening { get; }

        Task<bool> IsLocationAlwaysGrantedAsync();

        Task<GeoPosition> GetPositionAsync(TimeSpan? timeout = null, System.Threading.CancellationToken? token = null, bool includeHeading = false);

        /// <summary>
        /// Unlike the optional arguments of GetPositionAsync, minimumTime and minimumDistance must
        /// always be supplied.
        /// </summary>
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, GeoListenerSettings listenerSettings = null);

        Task<bool> StopListeningAsync();
    }
}
