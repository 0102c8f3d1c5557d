// Stand-in for Xamarin.Forms.Maps Position, Distance and MapSpan: geographic values and the region a map shows.
using System;

namespace Xamarin.Forms.Maps
{
    public readonly struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public override string ToString() => $"{Latitude:0.######}, {Longitude:0.######}";
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
    }

    /// <summary>
    /// Lacks the miles members and the == and != operators that Xamarin.Forms Distance has.
    /// </summary>
    public readonly struct Distance : IEquatable<Distance>
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / 1000.0;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000.0);

        public bool Equals(Distance other) => Meters.Equals(other.Meters);
        public override bool Equals(object obj) => obj is Distance d && Equals(d);
        public override int GetHashCode() => Meters.GetHashCode();
        public override string ToString() => $"{Meters:0.##} m";
    }

    /// <summary>
    /// Has no Equals override, so two spans with equal values still differ by reference, unlike
    /// Xamarin.Forms MapSpan, which compares center and extents.
    /// </summary>
    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371.0;
        const double KmPerDegreeLatitude = Math.PI * EarthRadiusKm / 180.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993203677616966E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993203677616966E-06), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2.0 * radius.Kilometers / KmPerDegreeLatitude;
            var kmPerDegreeLongitude = KmPerDegreeLatitude * Math.Cos(center.Latitude * Math.PI / 180.0);
            var longitudeDegrees = kmPerDegreeLongitude <= 0 ? 360.0 : 2.0 * radius.Kilometers / kmPerDegreeLongitude;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        public override string ToString() => $"center {Center}, {LatitudeDegrees:0.####}° x {LongitudeDegrees:0.####}°";
    }
}
