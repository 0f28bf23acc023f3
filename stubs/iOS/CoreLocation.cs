// Stands in for Xamarin.iOS' CoreLocation geocoder: a reverse lookup asks stubs/Geocoding for the
// nearest place and describes it as a placemark.
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Contacts;
using Geocoding.Stub;

namespace CoreLocation
{
    public class CLLocation
    {
        internal readonly double Latitude;
        internal readonly double Longitude;

        public CLLocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    public class CLPlacemark
    {
        private readonly Place _place;

        internal CLPlacemark(Place place)
        {
            _place = place;
            PostalAddress = new CNPostalAddress { Street = $"{place.Street} {place.Number}", City = place.City, PostalCode = place.PostalCode, Country = place.Country };
        }

        public string Country => _place.Country;
        public string IsoCountryCode => _place.CountryCode;
        public string AdministrativeArea => _place.Region;
        public string SubAdministrativeArea => _place.District;
        public string Locality => _place.City;
        public CNPostalAddress PostalAddress { get; }

        /// <summary>"address @ &lt;latitude,longitude&gt;".</summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} @ <{1},{2}>", _place.FormattedAddress, _place.Latitude, _place.Longitude);
    }

    public class CLGeocoder
    {
        /// <summary>The nearest place within the server's radius, none when nothing is near.</summary>
        public Task<CLPlacemark[]> ReverseGeocodeLocationAsync(CLLocation location)
        {
            return Task.FromResult(GeocodingServer.FindNearest(location.Latitude, location.Longitude, 1).Select(p => new CLPlacemark(p)).ToArray());
        }
    }
}
