namespace Zendanix.Belmerel.Shared
{
    /// <summary>
    /// Null level or status means the platform could not tell.
    /// </summary>
    public class PowerInfo
    {
        public int? BatteryLevel { get; set; }

        public PowerStatusEnum? Status { get; set; } = PowerStatusEnum.None;
    }

    public class GeoCoordinate
    {
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }
    }

    /// <summary>
    /// A place found for a coordinate.
    /// </summary>
    public class GeoLocation
    {
        public GeoCoordinate Coordinate { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string Region { get; set; }
        public string District { get; set; }
        public string FormattedAddress { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
    }

    /// <summary>
    /// The persisted data of an application.
    /// </summary>
    public interface IApplicationDataContext
    {
        bool CheckConsistency();
        void Clear();
    }

    /// <summary>
    /// Number and date formats of the user's region.
    /// </summary>
    public abstract class RegionalHelper
    {
        protected RegionalHelper()
        {
        }

        public abstract string FormatNumber(object value, bool currency, int decimalplaces, string defaulttext);
        public abstract string FormatNumber(object value, bool currency, bool currencysymbol, int decimalplaces, string defaulttext);
        public abstract string FormatShortDate(object value, string defaulttext = "");
        public abstract string GetDefaultCurrencyName();
    }
}
