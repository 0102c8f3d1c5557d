/*
 * Holds one location sample as four floats fixed at construction. Distance and Elevation are
 * bounded each time they are read, through MathUtil.Clamp, while Longitude and Latitude are
 * returned as stored.
 */
namespace CYMENIA.IO.Devices.DeviceServices.Geo
{
    using CYMENIA.Common.Util;

    public class GeoLocationData
    {
        private float _distance;
        private float _elevation;
        private float _longitude;
        private float _latitude;

        public GeoLocationData(float distance, float elevation, float longitude, float latitude)
        {
            this._distance = distance;
            this._elevation = elevation;
            this._longitude = longitude;
            this._latitude = latitude;
        }

        /// <summary>
        /// The bounds are 0 and float.MaxValue, so a negative stored distance reads as 0. Elevation
        /// uses 0 and 20000.
        /// </summary>
        public float Distance { get { return MathUtil.Clamp(0, this._distance, float.MaxValue); } }
        public float Elevation { get { return MathUtil.Clamp(0, this._elevation, 20000); } }
        public float Longitude { get { return this._longitude; } }
        public float Latitude { get { return this._latitude; } }
    }
}
