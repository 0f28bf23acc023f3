// Stands in for the Windows Runtime's map service (Windows.Services.Maps) and its geographic
// points: MapLocationFinder asks stubs/Geocoding for the places near a point.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Geocoding.Stub;
using Windows.Devices.Geolocation;

namespace Windows.Devices.Geolocation
{
    /// <summary>
    /// Answers reverse-geocoding queries from the local places list, with no network call. With a
    /// non-empty MapService.ServiceToken, FindLocationsAtAsync returns Success and up to five
    /// places within GeocodingServer.RadiusKm, nearest first, possibly none. Without a token it
    /// returns InvalidCredentials and an empty Locations list.
    /// </summary>
    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
    }

    public class Geopoint
    {
        public Geopoint(BasicGeoposition position)
        {
            Position = position;
        }

        public BasicGeoposition Position { get; }
    }
}

namespace Windows.Services.Maps
{
    public static class MapService
    {
        /// <summary>The app's key for the map service; queries without one are refused.</summary>
        public static string ServiceToken { get; set; }
    }

    public static class MapLocationFinder
    {
        /// <summary>The addresses near the point, nearest first.</summary>
        public static Task<MapLocationFinderResult> FindLocationsAtAsync(Geopoint queryPoint)
        {
            var result = new MapLocationFinderResult { Status = MapLocationFinderStatus.InvalidCredentials };
            if (!string.IsNullOrEmpty(MapService.ServiceToken))
            {
                result.Status = MapLocationFinderStatus.Success;
                result.Locations = GeocodingServer.FindNearest(queryPoint.Position.Latitude, queryPoint.Position.Longitude, 5)
                    .Select(p => new MapLocation { Address = new MapAddress(p) }).ToList();
            }
            return Task.FromResult(result);
        }
    }

    public class MapLocationFinderResult
    {
        public MapLocationFinderStatus Status { get; internal set; }
        public IReadOnlyList<MapLocation> Locations { get; internal set; } = new MapLocation[0];
    }

    public enum MapLocationFinderStatus
    {
        Success,
        InvalidCredentials
    }

    public class MapLocation
    {
        public MapAddress Address { get; internal set; }
    }

    public class MapAddress
    {
        internal MapAddress(Place place)
        {
            Street = place.Street;
            StreetNumber = place.Number;
            Town = place.City;
            Neighborhood = place.Neighborhood;
            District = place.District;
            Region = place.Region;
            Country = place.Country;
            CountryCode = place.CountryCode;
            PostCode = place.PostalCode;
            FormattedAddress = place.FormattedAddress;
        }

        public string Street { get; }
        public string StreetNumber { get; }
        public string Town { get; }
        public string Neighborhood { get; }
        public string District { get; }
        public string Region { get; }
        public string Country { get; }
        public string CountryCode { get; }
        public string PostCode { get; }
        public string FormattedAddress { get; }
    }
}
