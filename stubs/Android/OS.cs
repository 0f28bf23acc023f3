// Stands in for the device's OS services (Android.OS, Android.Util, Android.Views, Android.Locations):
// build strings, the battery broadcast's keys, bundles, storage, wake locks, the display and the
// geocoder, which asks stubs/Geocoding.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Stub;
using Geocoding.Stub;

namespace Android.OS
{
    public static class Build
    {
        public static string Serial { get; set; }
        public static string Host { get; set; }
        public static string Manufacturer { get; set; }
        public static string Model { get; set; }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; }
        }
    }

    /// <summary>The API level; the stand-in names none, so it prints as its number.</summary>
    public enum BuildVersionCodes
    {
    }

    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
        public const string ExtraPlugged = "plugged";
    }

    public enum BatteryPlugged
    {
        Ac = 1,
        Usb = 2,
        Wireless = 4
    }

    public enum BatteryStatus
    {
        Charging = 2,
        Discharging = 3,
        NotCharging = 4,
        Full = 5
    }

    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        internal T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public void PutBoolean(string key, bool value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutStringArray(string key, string[] value) => Values[key] = value;
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => AndroidDevice.Folder("sdcard");
    }

    public enum WakeLockFlags
    {
        ScreenDim = 6
    }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            // The level flags are ignored; only the tag is kept.
            return new WakeLock(tag);
        }

        /// <summary>Held while acquired: its tag is in AndroidDevice.HeldWakeLocks.</summary>
        public class WakeLock : Java.Lang.Object
        {
            private readonly string _tag;

            internal WakeLock(string tag)
            {
                _tag = tag;
            }

            public void Acquire() => AndroidDevice.HeldWakeLocks.Add(_tag);
            /// <summary>
            /// Releasing a lock that is not held removes nothing and does not fail, whereas Android
            /// throws for an under-locked wake lock.
            /// </summary>
            public void Release() => AndroidDevice.HeldWakeLocks.Remove(_tag);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }

    public static class Patterns
    {
        public static Java.Util.Regex.Pattern EmailAddress { get; } = new Java.Util.Regex.Pattern(@"[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)+");
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => new Display();
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public SurfaceOrientation Rotation => AndroidDevice.Rotation;

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = AndroidDevice.Metrics.WidthPixels;
            outMetrics.HeightPixels = AndroidDevice.Metrics.HeightPixels;
            outMetrics.Xdpi = AndroidDevice.Metrics.Xdpi;
            outMetrics.Ydpi = AndroidDevice.Metrics.Ydpi;
        }
    }
}

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        private readonly string _line;

        internal Address(Place place)
        {
            CountryName = place.Country;
            CountryCode = place.CountryCode;
            AdminArea = place.Region;
            SubAdminArea = place.District;
            Locality = place.City;
            SubLocality = place.Neighborhood;
            PostalCode = place.PostalCode;
            _line = place.FormattedAddress;
        }

        public string CountryName { get; }
        public string CountryCode { get; }
        public string AdminArea { get; }
        public string SubAdminArea { get; }
        public string Locality { get; }
        public string SubLocality { get; }
        public string PostalCode { get; }

        /// <summary>The address has one line, the formatted address; other indices give null.</summary>
        public string GetAddressLine(int index)
        {
            return index == 0 ? _line : null;
        }
    }

    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public static bool IsPresent { get; set; } = true;

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            // The coordinates are not range-checked as Android's Geocoder checks them, and results
            // come from GeocodingServer rather than from a geocoding service.
            return GeocodingServer.FindNearest(latitude, longitude, maxResults).Select(x => new Address(x)).ToList();
        }
    }
}
