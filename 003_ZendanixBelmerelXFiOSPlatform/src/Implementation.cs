/*
 * Implements the device, screen, power, storage and location members of
 * IBelmerelXFPlatformAbstraction for iOS. The assembly attribute registers the class with the
 * Xamarin.Forms DependencyService. Most members read a UIKit or Foundation property and hand it
 * back as an already completed task, either from an async method with no await or through a
 * TaskCompletionSource. Instances keep a lock-guarded count of screen-lock prevention requests and
 * attach one app-domain exception handler. GetDeviceID keeps its ID in the keychain, so later
 * calls return the stored value rather than a new one.
 */
using Foundation;
using Security;
using UIKit;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.Shared;
using System.Collections.Generic;
using Contacts;
using Zendanix.Belmerel.Shared.Storage;
using Zendanix.Belmerel.Shared.Storage.LocalFS;
using Zendanix.Belmerel.Mobile;
using GeoCoordinate = Zendanix.Belmerel.Shared.GeoCoordinate;
using System.IO;
using CoreLocation;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using System.Security;

[assembly: Xamarin.Forms.Dependency(typeof(Zendanix.Belmerel.XFiOSPlatform.XFiOSImplementation))]
namespace Zendanix.Belmerel.XFiOSPlatform
{
    /// <summary>
    /// Converts an NSDate by adding its SecondsSinceReferenceDate to nsRef, the Cocoa reference
    /// instant in UTC. For example, 86400 seconds lands exactly one day after nsRef, and a negative
    /// count gives an earlier time. Both results are in UTC, and the DateTimeOffset form has a zero
    /// offset.
    /// </summary>
    public static class NSDateExtenstions
    {
        public static DateTime ToDateTime(this NSDate nsdate) => nsRef.AddSeconds(nsdate.SecondsSinceReferenceDate);
        public static DateTimeOffset ToDateTimeOffset(this NSDate nsdate) => new DateTimeOffset(nsRef.AddSeconds(nsdate.SecondsSinceReferenceDate));
        private static DateTime nsRef = new DateTime(2001, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
    }


    public partial class XFiOSImplementation : IBelmerelXFPlatformAbstraction
    {
        #region [ DeviceID ]
        private object _deviceID_lock = new object();
        public static void Init()
        {
            //. do nothing
        }



        /// <summary>
        /// Looks up a generic-password keychain record keyed by a fixed service name and the app's
        /// bundle identifier. If that record is missing or has no Generic data, a new ID is created
        /// and saved with AfterFirstUnlock access, so it can be read while the device is locked
        /// once it has been unlocked after boot. Otherwise the stored data is returned.
        /// </summary>
        public async Task<string> GetDeviceID()
        {
            string result;
            var appServiceName = "KeyChainAccountStore";
            var appAccount = NSBundle.MainBundle.InfoDictionary["CFBundleIdentifier"].ToString();
            SecStatusCode code;
            var service = SecKeyChain.QueryAsRecord(new SecRecord(SecKind.GenericPassword)
            { Service = appServiceName, Account = appAccount }, out code);
            if (service?.Generic == null)
            {
                // Strips the hyphens from the vendor UUID, so its 36-character text becomes 32 hex
                // characters.
                var deviceID = UIDevice.CurrentDevice.IdentifierForVendor.AsString().Replace("-", "");
                SecKeyChain.Add(new SecRecord(SecKind.GenericPassword)
                {
                    Service = appServiceName,
                    Account = appAccount,
                    Generic = NSData.FromString(deviceID),
                    Accessible = SecAccessible.AfterFirstUnlock
                });
                result = deviceID;
            }
            else
            {
                result = service.Generic.ToString();

            }

            return result;
        }


        public async Task<string> GetDeviceName()
        {
            var result = UIKit.UIDevice.CurrentDevice.Name;
            return result;
        }

        public async Task<string> GetDeviceSKU()
        {
            var result = UIKit.UIDevice.CurrentDevice.Model;
            return result;
        }

        public async Task<string> GetOS()
        {
            return "iOS";
        }



        public Task<ScreenOrientationEnum> GetCurrentScreenOrientation()
        {
            // The result is set before the task is returned, so callers receive a task that has
            // already completed.
            var result = new TaskCompletionSource<ScreenOrientationEnum>();
            var orient = UIApplication.SharedApplication.StatusBarOrientation;
            // The status-bar landscape values are mapped to the opposite enum names, so
            // LandscapeLeft is reported as LandscapeRight and the reverse. The Unknown orientation
            // is reported as Unknown.
            switch (orient)
            {
                case UIInterfaceOrientation.LandscapeLeft:
                    result.SetResult(ScreenOrientationEnum.LandscapeRight);
                    break;
                case UIInterfaceOrientation.LandscapeRight:
                    result.SetResult(ScreenOrientationEnum.LandscapeLeft);
                    break;
                case UIInterfaceOrientation.Portrait:
                    result.SetResult(ScreenOrientationEnum.PortraitUp);
                    break;
                case UIInterfaceOrientation.PortraitUpsideDown:
                    result.SetResult(ScreenOrientationEnum.PortraitDown);
                    break;
                default:
                    result.SetResult(ScreenOrientationEnum.Unknown);
                    break;
            }

            return result.Task;
        }

        public Task<string> GetScreenInfo()
        {
            var result = new TaskCompletionSource<string>();
            result.SetResult("(not implemented)");
            return result.Task;
        }

        public Task<DevicePlatformEnum> GetCurrentDevicePlatform()
        {
            var result = new TaskCompletionSource<DevicePlatformEnum>();
            result.SetResult(DevicePlatformEnum.iOS);
            return result.Task;
        }

        public Task<UserInteractionModeEnum> GetCurrentUserInteractionMode()
        {
            var result = new TaskCompletionSource<UserInteractionModeEnum>();
            result.SetResult(UserInteractionModeEnum.Touch);
            return result.Task;
        }

        /// <summary>
        /// Only the phone and pad idioms are recognised; any other idiom, such as TV or CarPlay,
        /// yields Unknown.
        /// </summary>
        public Task<DeviceFormEnum> GetCurrentDeviceForm()
        {
            var result = new TaskCompletionSource<DeviceFormEnum>();
            switch (UIDevice.CurrentDevice.UserInterfaceIdiom)
            {
                case UIUserInterfaceIdiom.Phone:
                    result.SetResult(DeviceFormEnum.Phone);
                    break;
                case UIUserInterfaceIdiom.Pad:
                    result.SetResult(DeviceFormEnum.Tablet);
                    break;
                default:
                    result.SetResult(DeviceFormEnum.Unknown);
                    break;
            }
            return result.Task;
        }

        public Task<double?> GetCurrentScreenSize()
        {
            var result = new TaskCompletionSource<double?>();
            result.SetResult(null);
            return result.Task;
        }

        /// <summary>
        /// Battery monitoring is switched on before reading and left on afterwards, because UIKit
        /// reports a level of -1 and an Unknown state while monitoring is off.
        /// </summary>
        public async Task<PowerInfo> GetPowerInfo()
        {
            var info = new PowerInfo();
            UIDevice.CurrentDevice.BatteryMonitoringEnabled = true;
            // Scales the 0.0–1.0 level to a percentage and truncates it, so 0.456 becomes 45. A
            // level still reported as -1 comes out as -100.
            info.BatteryLevel = (int)(UIDevice.CurrentDevice.BatteryLevel * 100);
            switch (UIDevice.CurrentDevice.BatteryState)
            {
                case UIDeviceBatteryState.Charging:
                    // Status is a flags value. Charging sets both MainPower and Charging, Full
                    // sets MainPower without Charging, and Unplugged sets BatteryPower and
                    // Discharging.
                    info.Status |= PowerStatusEnum.MainPower | PowerStatusEnum.Charging;
                    break;
                case UIDeviceBatteryState.Full:
                    info.Status |= PowerStatusEnum.MainPower;
                    break;
                case UIDeviceBatteryState.Unplugged:
                    info.Status |= PowerStatusEnum.BatteryPower | PowerStatusEnum.Discharging;
                    break;
                case UIDeviceBatteryState.Unknown:
                default:
                    // An unknown or unlisted state leaves Status null rather than empty flags, so
                    // callers must handle null.
                    info.Status = null;
                    break;
            }

            return info;
        }

        /// <summary>
        /// Steps up one level from the Personal folder, which is the app's Documents directory, to
        /// reach the sandbox Library directory. GetTempFolder does the same to reach tmp.
        /// </summary>
        public async Task<IStorageFolder> GetLocalFolder()
        {
            return LocalFS.Current.GetFolderFromPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "..", "Library"));
        }

        public async Task<IStorageFolder> GetTempFolder()
        {
            return LocalFS.Current.GetFolderFromPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "..", "tmp"));
        }

        /// <summary>
        /// Removing the handler before adding it keeps it attached only once, so repeated calls
        /// still forward each exception a single time.
        /// </summary>
        public async Task RegisterUnhandledExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException -= Application_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += Application_UnhandledException;
        }

        /// <summary>
        /// Passes the exception to the current application, which must derive from
        /// BelmerelApplicationBase for the cast to succeed. An exception object that is not an
        /// Exception arrives as null because of the as cast.
        /// </summary>
        private void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ((BelmerelApplicationBase)XamarinFormsApplicationBase.Current).HandleUnhandledException(e.ExceptionObject as Exception);
        }


        /// <summary>
        /// Shared by RequestScreenLockPrevent and ReleaseScreenLockPrevent. The lock keeps each
        /// count change and its idle-timer switch together, so concurrent calls cannot leave the
        /// timer in the wrong state.
        /// </summary>
        private object _dispReq_lock = new object();
        private int _reqCount = 0;

        /// <summary>
        /// Only the first outstanding request disables the idle timer. For example, three requests
        /// raise the count to 3, and the timer stays off until three releases bring it back to 0.
        /// </summary>
        public async Task RequestScreenLockPrevent()
        {
            lock (_dispReq_lock)
            {
                if (_reqCount == 0)
                    UIApplication.SharedApplication.IdleTimerDisabled = true;
                _reqCount++;
            }
        }

        public async Task ReleaseScreenLockPrevent()
        {
            lock (_dispReq_lock)
            {
                // A release with no outstanding request is ignored, so the count never goes below
                // zero.
                if (_reqCount == 0) return;

                if (_reqCount == 1)
                    UIApplication.SharedApplication.IdleTimerDisabled = false;
                _reqCount--;
            }
        }

        /// <summary>
        /// Always reports High; no measurement of the device is made.
        /// </summary>
        public async Task<DevicePerformanceLevelEnum> GetDevicePerformanceLevel()
        {
            var pLevel = DevicePerformanceLevelEnum.High;
            return pLevel;
        }

        #endregion

        /// <summary>
        /// Starts at the key window's root controller and looks one presentation level deep. A
        /// presented navigation controller yields its top controller, a presented tab bar
        /// controller yields its selected controller, and any other presented controller is
        /// returned as is.
        /// </summary>
        private UIViewController GetVisibleViewController()
        {
            var vc = UIApplication.SharedApplication.KeyWindow.RootViewController;

            if (vc.PresentedViewController == null)
                return vc;

            if (vc.PresentedViewController is UINavigationController)
            {
                return ((UINavigationController)vc.PresentedViewController).TopViewController;
            }

            if (vc.PresentedViewController is UITabBarController)
            {
                return ((UITabBarController)vc.PresentedViewController).SelectedViewController;
            }

            return vc.PresentedViewController;
        }

        /// <summary>
        /// Parses CFBundleShortVersionString with System.Version, so "2.1.5" becomes 2.1.5. A
        /// missing key gives a null string, and that or a value Version cannot parse, such as a
        /// bare "3", falls back to 0.0.0.0.
        /// </summary>
        public Task<Version> GetApplicationVersion()
        {
            Version result;
            string versionNumber = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString")?.ToString();

            try
            {
                result = new Version(versionNumber);
            }
            catch
            {
                result = new Version(0, 0, 0, 0);
            }

            TaskCompletionSource<Version> resultCommon = new TaskCompletionSource<Version>();
            resultCommon.SetResult(result);
            return resultCommon.Task;
        }

        
        /// <summary>
        /// Returns an empty list without calling the geocoder when either latitude or longitude is
        /// missing. Otherwise each placemark from the reverse lookup becomes one GeoLocation that
        /// carries the input coordinate rather than the placemark's own location.
        /// </summary>
        public async Task<List<GeoLocation>> GetGeolocationFromCoordinates(GeoCoordinate coordinate)
        {
            var result = new List<GeoLocation>();
            if (!((coordinate.Latitude.HasValue && coordinate.Longitude.HasValue)))
                return result;

            var rawLocation = new CLLocation(coordinate.Latitude.Value, coordinate.Longitude.Value);
            CLGeocoder geocoder = new CLGeocoder();

            var resultGeoLocations = await geocoder.ReverseGeocodeLocationAsync(rawLocation);

            foreach(var r in resultGeoLocations)
            {
                // FormattedAddress keeps only the trimmed text before the first '@' in the
                // placemark's string form. The street, city and postal code come from the
                // placemark's postal address and stay null when it has none.
                result.Add(new GeoLocation()
                {
                    Coordinate = coordinate,
                    CountryName = r.Country,
                    CountryCode = r.IsoCountryCode,
                    Region = r.AdministrativeArea,
                    District = r.SubAdministrativeArea,
                    FormattedAddress = r.ToString().Split('@')[0].Trim(),
                    Street = r.PostalAddress?.Street,
                    City = r.PostalAddress?.City,
                    Locality = r.Locality,
                    PostalCode = r.PostalAddress?.PostalCode
                });
            }
            return result;
        }
    }

}
