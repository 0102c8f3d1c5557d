/*
 * Turns a session's latitude and longitude measurements into map positions and works out a center
 * and radius that frame them. Update rebuilds MapRoute by pairing the two series by index in
 * GetCoordinates. When any points result, CalculateViewRadius sets Center and Radius from the
 * route's bounding box, using the nested haversine helper to measure the box diagonal. Callers
 * read the three properties after Update returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms.Maps;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionMapCellViewModel : ViewModel<Session>
    {
        public ReviewSessionMapCellViewModel(Session session)
            : base(session)
        {

        }


        public IList<Position> MapRoute { get; private set; }

        /// <summary>
        /// Written only when the route has points; after an update that finds no points, both keep
        /// their earlier values or their defaults.
        /// </summary>
        public Position Center { get; private set; }
        public double Radius { get; private set; }

        public void Update()
        {
            // A call made while an update is already running returns at once and changes nothing.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                MapRoute = new List<Position>();

                var lat = Model.Data.GetMeasurementsData(MeasurementType.Latitude);

                var lon = Model.Data.GetMeasurementsData(MeasurementType.Longitude);

                if (lat != null && lat.Count > 0 && lon != null && lon.Count > 0)
                {
                    MapRoute = GetCoordinates(lat, lon);
                }

                // Runs only when MapRoute has points, since Min and Max need a non-empty list;
                // the finally block still clears IsBusy.
                if (MapRoute.Count > 0)
                    CalculateViewRadius();

            }
            finally
            {
                IsBusy = false;
            }

        }

        private IList<Position> GetCoordinates(MeasurementData lat, MeasurementData log)
        {
            // Unequal lengths give no route rather than a shortened one: 120 latitudes and 119
            // longitudes yield no points.
            if (lat.Count != log.Count)
            {
                return new List<Position>();
            }

            var a = lat.AsQueryable();
            var b = log.AsQueryable();

            return a.Zip(b, (x, y) => new Position(x.Value, y.Value)).ToList();
        }




        private void CalculateViewRadius()
        {
            var lats = new List<double>();
            var lngs = new List<double>();
            foreach (var pos in MapRoute)
            {
                lats.Add(pos.Latitude);
                lngs.Add(pos.Longitude);
            }

            var minLat = lats.Min();
            var maxLat = lats.Max();
            var minLng = lngs.Min();
            var maxLng = lngs.Max();

            // This is the midpoint of the bounding box, not the mean of the points: latitudes 10,
            // 11 and 14 give 12.
            var midLat = (minLat + maxLat) / 2;
            var midLng = (minLng + maxLng) / 2;

            // Distance between the box's south-west and north-east corners, in kilometers.
            double d = DistanceCalculation.GeoCodeCalc.CalcDistance(minLat, minLng, maxLat, maxLng, DistanceCalculation.GeoCodeCalcMeasurement.Kilometers);

            Center = new Position(midLat, midLng);
            // A 2 km diagonal gives 1.4 km; a 0.5 km diagonal gives 0.35, which is raised to the
            // 0.75 km floor, so a single point still gets a nonzero span.
            Radius = Math.Max(0.75, d * 0.7); // kilometers
        }

        private class DistanceCalculation
        {
            public enum GeoCodeCalcMeasurement : int
            {
                Miles = 0,
                Kilometers = 1
            };

            public static class GeoCodeCalc
            {
                public const double EarthRadiusInMiles = 3956.0;
                public const double EarthRadiusInKilometers = 6367.0;
                public static double ToRadian(double val) { return val * (Math.PI / 180); }
                public static double DiffRadian(double val1, double val2) { return ToRadian(val2) - ToRadian(val1); }

                public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
                {
                    return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
                }

                public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
                {
                    double radius = EarthRadiusInMiles;
                    // Any unit other than Kilometers uses the miles radius.
                    if (m == GeoCodeCalcMeasurement.Kilometers) { radius = EarthRadiusInKilometers; }
                    // Haversine formula; Math.Min keeps the Asin argument at most 1, because
                    // rounding could push it above 1 and yield NaN.
                    return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0)))));
                }

            }
        }
    }

}
