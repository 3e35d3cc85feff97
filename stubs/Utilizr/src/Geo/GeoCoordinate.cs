// Stand-in for Utilizr.Geo.GeoCoordinate (the maker's geo helpers): a point on the earth and great-circle distances.
using System;

namespace Utilizr.Geo
{
    public class GeoCoordinate
    {
        private const double EarthRadiusMetres = 6371000;

        public double Latitude { get; }

        public double Longitude { get; }

        public GeoCoordinate(double latitude, double longitude)
        {
            if (latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// The distance in metres (haversine).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var dLat = Rad(other.Latitude - Latitude);
            var dLon = Rad(other.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(Latitude)) * Math.Cos(Rad(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadiusMetres * Math.Asin(Math.Sqrt(a));
        }
    }
}
