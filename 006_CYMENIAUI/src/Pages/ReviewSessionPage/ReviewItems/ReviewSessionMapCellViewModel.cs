/*
 * Turns a session's latitude and longitude measurements into a map route and picks a center and
 * radius that frame it. Update builds the route by pairing the two series by index, then derives
 * the view from the route's bounding box; the nested GeoCodeCalc supplies a great-circle distance
 * for the box diagonal. Update does nothing while the view model is already busy.
 */
using System;
using System.Linq;
using Xamarin.Forms.Maps;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using System.Collections.Generic;
using CYMENIA.Data.Model;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionMapCellViewModel : ViewModel<Session>
    {

        class DistanceCalculation
        {
            public enum GeoCodeCalcMeasurement : int
            {
                Miles = 0,
                Kilometers = 1
            }

            public static class GeoCodeCalc
            {
                /// <summary>
                /// Mean Earth radius figures that scale the angular distance into miles or
                /// kilometers.
                /// </summary>
                public const double EarthRadiusInMiles = 3956.0;

                public const double EarthRadiusInKilometers = 6367.0;

                public static double ToRadian(double val)
                {
                    return (Math.PI / 180) * val;
                }

                public static double DiffRadian(double val1, double val2)
                {
                    return ToRadian(val2) - ToRadian(val1);
                }

                public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
                {
                    // Defaults to miles when no unit is given.
                    return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
                }

                public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
                {
                    double radius = GeoCodeCalc.EarthRadiusInMiles;

                    if (m == GeoCodeCalcMeasurement.Kilometers)
                    {
                        radius = GeoCodeCalc.EarthRadiusInKilometers;
                    }

                    // Haversine formula; Math.Min caps the square root at 1 so rounding cannot
                    // push Asin out of its domain and return NaN. Example: two points one degree
                    // of latitude apart on one meridian give 6367 × π/180 ≈ 111.1 km.
                    return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt(Math.Pow(Math.Sin(DiffRadian(lat1, lat2) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin(DiffRadian(lng1, lng2) / 2.0), 2.0))));
                }
            }
        }

        public ReviewSessionMapCellViewModel(Session session)
            : base(session)
        {

        }

        public IList<Position> MapRoute { get; private set; }

        public Position Center { get; private set; }

        public double Radius { get; private set; }

        public void Update()
        {
            if (IsBusy)
            {
                return;
            }

            using (BeginBusy(""))
            {
                // The route is reset first, so a session without position data ends up with an
                // empty route rather than the previous one.
                MapRoute = new List<Position>();

                var lat = Model.Data.GetMeasurementsData(MeasurementType.Latitude);
                var log = Model.Data.GetMeasurementsData(MeasurementType.Longitude);
                if (lat != null && lat.Count > 0 && log != null && log.Count > 0)
                {
                    MapRoute = GetCoordinates(lat, log);
                }

                CalculateViewRadius();
            }
        }

        private IList<Position> GetCoordinates(MeasurementData lat, MeasurementData log)
        {

            // Series of different lengths are not paired by index; they yield no route at all.
            if (lat.Count != log.Count)
            {
                return new List<Position>();
            }
            return lat.AsQueryable()
                      .Zip(log.AsQueryable(), (a, b) => new Position(a.Value, b.Value))
                      .ToList();
        }

        private void CalculateViewRadius()
        {
            if (MapRoute == null || MapRoute.Count == 0)
            {
                // An empty route centers at 0,0 with zero radius.
                Center = new Position(0, 0);
                Radius = 0.0;
                return;
            }

            List<double> lats = new List<double>();
            List<double> lngs = new List<double>();
            foreach (Position pos in MapRoute)
            {
                lats.Add(pos.Latitude);
                lngs.Add(pos.Longitude);
            }

            double minLat = lats.Min();
            double maxLat = lats.Max();
            double minLng = lngs.Min();
            double maxLng = lngs.Max();

            var avgLat = (minLat + maxLat) / 2.0;
            var avgLng = (minLng + maxLng) / 2.0;

            var latLngDistance = DistanceCalculation.GeoCodeCalc.CalcDistance(minLat, minLng, maxLat, maxLng, DistanceCalculation.GeoCodeCalcMeasurement.Kilometers);

            Center = new Position(avgLat, avgLng);
            // Center is the middle of the bounding box, not the mean of the points. Radius is 70%
            // of the box diagonal in kilometers with a floor of 0.75, so a 2 km diagonal gives 1.4
            // and a 0.5 km one gives 0.75.
            Radius = Math.Max(0.75, latLngDistance * 0.7);
        }
    }
}
