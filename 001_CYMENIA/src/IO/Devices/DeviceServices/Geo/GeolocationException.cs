/*
 * Exception carrying a GeolocationError, with the error value appended to its message. Both
 * constructors reject values not defined in the enum with an ArgumentException. That check runs
 * after the base message has already been built, so the caller receives the ArgumentException
 * instead of this exception.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    [Serializable]
    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occured: " + error)
        {
            if (!Enum.IsDefined(typeof(GeolocationError), error))
                throw new ArgumentException("error is not a valid GelocationError member", "error");
            Error = error;
        }

        public GeolocationException(GeolocationError error, Exception innerException)
            : base("A geolocation error occured: " + error, innerException)
        {
            if (!Enum.IsDefined(typeof(GeolocationError), error))
                throw new ArgumentException("error is not a valid GelocationError member", nameof(error));
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }
}
