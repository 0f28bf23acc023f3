/*
 * Declares, as one asynchronous contract, the device, storage, user-data and UI services that
 * shared Xamarin.Forms code calls, so each platform supplies its own implementation.
 */
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Shared.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.XF
{
    public interface IBelmerelXFPlatformAbstraction
    {
        Task<string> GetDeviceID();
        Task<string> GetDeviceName();
        Task<string> GetDeviceSKU();
        Task<string> GetOS();
        Task<ScreenOrientationEnum> GetCurrentScreenOrientation();
        Task<UserInteractionModeEnum> GetCurrentUserInteractionMode();
        Task<DevicePlatformEnum> GetCurrentDevicePlatform();
        Task<DeviceFormEnum> GetCurrentDeviceForm();
        /// <summary>
        /// The nullable result lets an implementation report no screen size.
        /// </summary>
        Task<double?> GetCurrentScreenSize();
        Task<string> GetScreenInfo();
        Task<PowerInfo> GetPowerInfo();
        Task<IStorageFolder> GetLocalFolder();
        Task<IStorageFolder> GetTempFolder();
        Task RegisterUnhandledExceptionHandler();
        Task RequestScreenLockPrevent();
        Task ReleaseScreenLockPrevent();
        Task<System.Version> GetApplicationVersion();
        /// <summary>
        /// Reverse geocoding returns a list, so one coordinate can map to several locations or to
        /// none.
        /// </summary>
        Task<List<GeoLocation>> GetGeolocationFromCoordinates(GeoCoordinate coordinate);
        Task<UserInfo> GetUserInfo();
        Task<List<Contact>> GetContacts();
        Task<List<Account>> GetAccounts();
        Task StartWebBrowser(WebBrowserRequestArgs args);
        /// <summary>
        /// Both ShowMessageBox forms take the Page to show over; only the two-button form returns a
        /// bool.
        /// </summary>
        Task ShowMessageBox(Xamarin.Forms.Page page, string caption, string message, string buttoncaption);
        Task<bool> ShowMessageBox(Xamarin.Forms.Page page, string caption, string message, string acceptcaption, string cancelcaption);
        Task<string> GetSSID();
        Task<DevicePerformanceLevelEnum> GetDevicePerformanceLevel();
    }


}
