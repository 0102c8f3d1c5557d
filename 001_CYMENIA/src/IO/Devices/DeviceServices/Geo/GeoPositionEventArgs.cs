/*
 * Event payloads for location updates and location errors: the position payload refuses null,
 * while the error payload accepts any object, null included.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    public class GeoPositionEventArgs : EventArgs
    {
        public GeoPosition Position { get; private set; }

        public GeoPositionEventArgs(GeoPosition position)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));
            Position = position;
        }
    }

    public class GeoPositionErrorEventArgs : EventArgs
    {
        public object Error { get; private set; }

        public GeoPositionErrorEventArgs(object error)
        {
            Error = error;
        }
    }
}
