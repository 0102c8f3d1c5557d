/*
 * Mutable location fix with a timestamp, coordinates, altitude, accuracies and speed. The
 * coordinate constructor stamps the current UTC time and leaves the other values at 0, while the
 * copy constructor duplicates all seven properties of another instance and rejects null.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    public class GeoPosition
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Speed { get; set; }

        /// <summary>
        /// Leaves every value at its default, including a default Timestamp.
        /// </summary>
        public GeoPosition() { }

        public GeoPosition(double latitude, double longitude)
        {
            Timestamp = DateTimeOffset.UtcNow;
            Latitude = latitude;
            Longitude = longitude;
        }

        public GeoPosition(GeoPosition position)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));
            Timestamp = position.Timestamp;
            Latitude = position.Latitude;
            Longitude = position.Longitude;
            Altitude = position.Altitude;
            AltitudeAccuracy = position.AltitudeAccuracy;
            Accuracy = position.Accuracy;
            Speed = position.Speed;
        }
    }

}
