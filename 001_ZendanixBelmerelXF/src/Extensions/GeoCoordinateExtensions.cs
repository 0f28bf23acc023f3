using System.Collections.Generic;
using System.Threading.Tasks;
using Zendanix.Belmerel.Shared;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF.Extensions
{
    /// <summary>
    /// Geographic coordinate helper class
    /// </summary>
    public static class GeoCoordinateExtensions
    {

        /// <summary>
        /// Gets the geolocations for the coordinates.
        /// </summary>
        /// <param name="coordinate">Geocoordinate</param>
        /// <returns>Task</returns>
        public static Task<List<GeoLocation>> GetGeolocationFromCoordinatesAsync(this GeoCoordinate coordinate)
        {
            // Needs a platform implementation registered with the DependencyService; without one
            // the call has nothing to resolve.
            return DependencyService.Get<IBelmerelXFPlatformAbstraction>().GetGeolocationFromCoordinates(coordinate);
        }
    }
}
