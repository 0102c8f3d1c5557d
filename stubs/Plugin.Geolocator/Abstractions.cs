// Stand-in for Plugin.Geolocator: the abstractions (IGeolocator, Position, event args, listener settings).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
	public interface IGeolocator
	{
		event EventHandler<PositionErrorEventArgs> PositionError;
		event EventHandler<PositionEventArgs> PositionChanged;

		double DesiredAccuracy { get; set; }
		bool IsListening { get; }
		bool SupportsHeading { get; }
		bool IsGeolocationAvailable { get; }
		bool IsGeolocationEnabled { get; }

		Task<Position> GetLastKnownLocationAsync();
		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
		Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
		Task<bool> StopListeningAsync();
	}

	public class Position
	{
		public Position() { }

		public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }

		/// <summary>
		/// A null position fails here with NullReferenceException, where the plugin throws
		/// ArgumentNullException.
		/// </summary>
		public Position(Position position)
		{
			Timestamp = position.Timestamp; Latitude = position.Latitude; Longitude = position.Longitude; Altitude = position.Altitude;
			Accuracy = position.Accuracy; AltitudeAccuracy = position.AltitudeAccuracy; Heading = position.Heading; Speed = position.Speed;
		}

		public DateTimeOffset Timestamp { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double Accuracy { get; set; }
		public double AltitudeAccuracy { get; set; }
		public double Heading { get; set; }
		public double Speed { get; set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs(Position position) { Position = position ?? throw new ArgumentNullException(nameof(position)); }
		public Position Position { get; }
	}

	public enum GeolocationError { PositionUnavailable, Unauthorized }

	public class PositionErrorEventArgs : EventArgs
	{
		public PositionErrorEventArgs(GeolocationError error) { Error = error; }
		public GeolocationError Error { get; }
	}

	public class GeolocationException : Exception
	{
		public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error) { Error = error; }
		public GeolocationError Error { get; }
	}

	public enum ActivityType { Other, AutomotiveNavigation, Fitness, OtherNavigation }

	public class ListenerSettings
	{
		public bool AllowBackgroundUpdates { get; set; }
		public bool PauseLocationUpdatesAutomatically { get; set; } = true;
		public ActivityType ActivityType { get; set; } = ActivityType.Other;
		public bool ListenForSignificantChanges { get; set; }
		public bool DeferLocationUpdates { get; set; }
		public double? DeferralDistanceMeters { get; set; } = 500;
		public TimeSpan? DeferralTime { get; set; } = TimeSpan.FromMinutes(5);
	}
}
