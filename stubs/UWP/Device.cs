// Stands in for the device as the Windows Runtime reports it: its identity, display, battery,
// network connection and keep-awake requests. Each value is plain settable state a test fills.
using System;
using Windows.System.Power;

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    /// <summary>Every instance reads the device's values below.</summary>
    public class EasClientDeviceInformation
    {
        public static Guid DeviceId { get; set; }
        public static string DeviceFriendlyName { get; set; }
        public static string DeviceSystemSku { get; set; }
        public static string DeviceOperatingSystem { get; set; }

        public Guid Id => DeviceId;
        public string FriendlyName => DeviceFriendlyName;
        public string SystemSku => DeviceSystemSku;
        public string OperatingSystem => DeviceOperatingSystem;
    }
}

namespace Windows.Graphics.Display
{
    public class DisplayInformation
    {
        public static DisplayInformation CurrentView { get; set; } = new DisplayInformation();

        public static DisplayInformation GetForCurrentView()
        {
            return CurrentView;
        }

        public DisplayOrientations CurrentOrientation { get; set; }

        /// <summary>Null when the display does not report its size.</summary>
        public double? DiagonalSizeInInches { get; set; }
    }

    public enum DisplayOrientations
    {
        None,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }
}

namespace Windows.Devices.Power
{
    public class Battery
    {
        /// <summary>All of the device's batteries as one.</summary>
        public static Battery AggregateBattery { get; } = new Battery();

        public BatteryReport Report { get; set; } = new BatteryReport();

        public BatteryReport GetReport()
        {
            return Report;
        }
    }

    public class BatteryReport
    {
        public int? RemainingCapacityInMilliwattHours { get; set; }
        public int? FullChargeCapacityInMilliwattHours { get; set; }
        public BatteryStatus Status { get; set; }
    }
}

namespace Windows.System.Power
{
    public enum BatteryStatus
    {
        NotPresent,
        Discharging,
        Idle,
        Charging
    }
}

namespace Windows.System.Display
{
    /// <summary>A request to keep the screen on; it stays on while any request is active.</summary>
    public class DisplayRequest
    {
        /// <summary>How many requests keep the screen on now.</summary>
        public static int ActiveRequests { get; set; }

        public void RequestActive()
        {
            ActiveRequests++;
        }

        public void RequestRelease()
        {
            ActiveRequests--;
        }
    }
}

namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        /// <summary>The connection the device reaches the internet through; null without one.</summary>
        public static ConnectionProfile InternetConnectionProfile { get; set; }

        public static ConnectionProfile GetInternetConnectionProfile()
        {
            return InternetConnectionProfile;
        }
    }

    public class ConnectionProfile
    {
        public bool IsWlanConnectionProfile { get; set; }
        public WlanConnectionProfileDetails WlanConnectionProfileDetails { get; set; }
    }

    public class WlanConnectionProfileDetails
    {
        public string ConnectedSsid { get; set; }

        public string GetConnectedSsid()
        {
            return ConnectedSsid;
        }
    }
}
