// Stand-in for Plugin.Geolocator: a GPS that moves along a loop route around a start point as time passes.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		static readonly Lazy<IGeolocator> s_current = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

		public static bool IsSupported => true;

		public static IGeolocator Current => s_current.Value;
	}

	/// <summary>
	/// Positions follow a circle of RouteRadiusMeters around (StartLatitude, StartLongitude) at
	/// SpeedMetersPerSecond, with a gentle rise and fall; while listening one fix is reported every
	/// UpdateInterval on the main thread (when it moved at least the minimum distance).
	/// </summary>
	public class GeolocatorImplementation : IGeolocator
	{
		static readonly DateTimeOffset s_epoch = DateTimeOffset.Now;
		const double MetersPerDegree = 111320;

		public static double StartLatitude { get; set; } = 47.0707;
		public static double StartLongitude { get; set; } = 15.4395;
		public static double StartAltitude { get; set; } = 353;
		public static double RouteRadiusMeters { get; set; } = 250;
		public static double SpeedMetersPerSecond { get; set; } = 3;
		public static TimeSpan UpdateInterval { get; set; } = TimeSpan.FromSeconds(1);

		CancellationTokenSource _listening;
		Position _last;

		/// <summary>
		/// Never raised in this stub; the plugin raises it when location providers become
		/// unavailable.
		/// </summary>
		public event EventHandler<PositionErrorEventArgs> PositionError;
		public event EventHandler<PositionEventArgs> PositionChanged;

		public double DesiredAccuracy { get; set; } = 100;
		public bool IsListening => _listening != null;
		public bool SupportsHeading => true;
		/// <summary>
		/// Fixed to true, where the plugin reports the device's provider state.
		/// </summary>
		public bool IsGeolocationAvailable => true;
		public bool IsGeolocationEnabled => true;

		/// <summary>Where the route is at the given time.</summary>
		public static Position PositionAt(DateTimeOffset time)
		{
			var seconds = (time - s_epoch).TotalSeconds;
			var angle = SpeedMetersPerSecond * seconds / RouteRadiusMeters;
			var north = RouteRadiusMeters * Math.Sin(angle);
			var east = RouteRadiusMeters * (1 - Math.Cos(angle));
			var heading = (Math.Atan2(Math.Sin(angle), Math.Cos(angle)) * 180 / Math.PI + 360) % 360;
			return new Position
			{
				Timestamp = time,
				Latitude = StartLatitude + north / MetersPerDegree,
				Longitude = StartLongitude + east / (MetersPerDegree * Math.Cos(StartLatitude * Math.PI / 180)),
				Altitude = StartAltitude + 8 * Math.Sin(angle),
				Accuracy = 4,
				AltitudeAccuracy = 3,
				Heading = heading,
				Speed = SpeedMetersPerSecond,
			};
		}

		/// <summary>
		/// Null until this stub has produced a fix; the plugin asks the platform for its last known
		/// location.
		/// </summary>
		public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(_last);

		/// <summary>
		/// Unlike the plugin, which honours the timeout, this ignores timeout and includeHeading
		/// and answers after about 200 ms with the route position for that moment; only the token
		/// can cancel it.
		/// </summary>
		public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
		{
			await Task.Delay(TimeSpan.FromMilliseconds(200), token ?? CancellationToken.None).ConfigureAwait(false);
			_last = PositionAt(DateTimeOffset.Now);
			return new Position(_last);
		}

		/// <summary>
		/// minimumTime, includeHeading and listenerSettings are ignored: fixes come every
		/// UpdateInterval, unlike the plugin, which passes minimumTime to the platform.
		/// </summary>
		public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
		{
			if (minimumTime.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException(nameof(minimumTime));
			if (minimumDistance < 0) throw new ArgumentOutOfRangeException(nameof(minimumDistance));
			if (IsListening) throw new InvalidOperationException("This Geolocator is already listening");

			var cts = _listening = new CancellationTokenSource();
			Position reported = null;
			Task.Run(async () => {
				while (!cts.IsCancellationRequested)
				{
					var position = PositionAt(DateTimeOffset.Now);
					if (reported == null || GeolocatorUtils.CalculateDistance(reported, position) * 1000 >= minimumDistance)
					{
						reported = position;
						_last = position;
						Looper.MainLooper.Post(() => { if (!cts.IsCancellationRequested) PositionChanged?.Invoke(this, new PositionEventArgs(new Position(position))); });
					}
					try { await Task.Delay(UpdateInterval, cts.Token).ConfigureAwait(false); }
					catch (OperationCanceledException) { }
				}
			});
			return Task.FromResult(true);
		}

		public Task<bool> StopListeningAsync()
		{
			var cts = _listening;
			_listening = null;
			cts?.Cancel();
			return Task.FromResult(true);
		}
	}

	public static class GeolocatorUtils
	{
		public enum DistanceUnits { Kilometers, Miles }

		/// <summary>Great-circle (haversine) distance.</summary>
		public static double CalculateDistance(Position position, Position position2, DistanceUnits units = DistanceUnits.Kilometers) =>
			CalculateDistance(position.Latitude, position.Longitude, position2.Latitude, position2.Longitude, units);

		public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units = DistanceUnits.Kilometers)
		{
			const double earthRadiusKm = 6371.0088;
			double Rad(double d) => d * Math.PI / 180;
			var dLat = Rad(latitudeEnd - latitudeStart);
			var dLon = Rad(longitudeEnd - longitudeStart);
			var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(latitudeStart)) * Math.Cos(Rad(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			var km = earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
			return units == DistanceUnits.Miles ? km / 1.609344 : km;
		}
	}
}
