// Stands in for the reverse-geocoding servers behind Android's Geocoder, iOS's CLGeocoder and UWP's
// MapLocationFinder: a small places file and a nearest-places lookup.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Geocoding.Stub
{
    /// <summary>
    /// Loads the places from an embedded places.csv on first use and answers nearest-place queries.
    /// FindNearest takes each place's haversine distance to the point, keeps those within RadiusKm
    /// and returns at most maxResults of them, nearest first.
    /// </summary>
    public class Place
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Street { get; set; }
        public string Number { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Neighborhood { get; set; }
        public string District { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }

        /// <summary>"Street Number, PostalCode City, Country".</summary>
        public string FormattedAddress
        {
            get { return $"{Street} {Number}, {PostalCode} {City}, {Country}"; }
        }
    }

    public static class GeocodingServer
    {
        private static List<Place> _places;

        /// <summary>How far from the asked point a place may lie.</summary>
        public static double RadiusKm { get; set; } = 25;

        public static List<Place> Places
        {
            get { return _places ?? (_places = Load()); }
        }

        /// <summary>
        /// The places within RadiusKm of the point, nearest first, at most maxResults of them.
        /// </summary>
        public static List<Place> FindNearest(double latitude, double longitude, int maxResults)
        {
            return Places
                .Select(p => new { Place = p, Distance = DistanceKm(latitude, longitude, p.Latitude, p.Longitude) })
                .Where(x => x.Distance <= RadiusKm)
                .OrderBy(x => x.Distance)
                .Take(maxResults)
                .Select(x => x.Place)
                .ToList();
        }

        /// <summary>Great-circle distance (haversine) on a sphere of the earth's mean radius.</summary>
        public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * 6371.0 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static List<Place> Load()
        {
            using (var reader = new StreamReader(typeof(GeocodingServer).Assembly.GetManifestResourceStream("places.csv")))
            {
                // Skips the header line. Each other line is split on ';' into eleven fields in
                // Place's order, and its numbers are parsed in the invariant culture.
                return reader.ReadToEnd()
                    .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Skip(1)
                    .Select(line => line.TrimEnd('\r').Split(';'))
                    .Select(f => new Place
                    {
                        Latitude = double.Parse(f[0], CultureInfo.InvariantCulture),
                        Longitude = double.Parse(f[1], CultureInfo.InvariantCulture),
                        Street = f[2],
                        Number = f[3],
                        PostalCode = f[4],
                        City = f[5],
                        Neighborhood = f[6],
                        District = f[7],
                        Region = f[8],
                        Country = f[9],
                        CountryCode = f[10]
                    })
                    .ToList();
            }
        }
    }
}
