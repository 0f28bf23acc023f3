/*
 * Extends the shared application base with the device services a mobile host must supply: device
 * form and platform, settings dictionaries, clipboard, error log, user, contacts, accounts, power
 * and screen lock. Initialize first runs the base initialization, then blocks on the platform's
 * device query and caches two of its values. Until then CurrentDeviceForm and
 * CurrentDevicePlatform hold their enum defaults. FindViewTypeByID and GetPowerInfoAsync forward
 * unchanged to protected abstract hooks that each platform overrides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;

namespace Zendanix.Belmerel.Mobile
{
    /// <summary>
    /// Base of a mobile application: the device, its services and the application's storage.
    /// </summary>
    public abstract class MobileApplicationBase : BelmerelApplicationBase
    {
        /// <summary>
        /// Hides the base Current with new, so both names read and write the one static slot that
        /// the base constructor fills.
        /// </summary>
        public static new MobileApplicationBase Current
        {
            // The as cast gives null whenever the running application does not derive from this
            // class.
            get { return BelmerelApplicationBase.Current as MobileApplicationBase; }
            protected set { BelmerelApplicationBase.Current = value; }
        }

        public DeviceFormEnum CurrentDeviceForm { get; private set; }

        public DevicePlatformEnum CurrentDevicePlatform { get; private set; }

        /// <summary>
        /// Reads the device once.
        /// </summary>
        public override void Initialize()
        {
            // The base call comes first, so UITaskScheduler is already captured when the device
            // query runs.
            base.Initialize();
            // On the UI thread, Sync runs the hook on the thread pool, so the blocking wait cannot
            // deadlock. An exception from the hook is rethrown out of Initialize.
            MobileDeviceInfo info = BelmerelTask.Sync(() => OnGetMobileDeviceInfo());
            // Only form and platform are kept. UserInteractionMode, ScreenSize and
            // DevicePerformanceLevel of the returned info are dropped here.
            CurrentDeviceForm = info.DeviceForm;
            CurrentDevicePlatform = info.DevicePlatform;
        }

        /// <summary>
        /// Must return a non-null info, because Initialize reads its properties directly.
        /// </summary>
        protected abstract Task<MobileDeviceInfo> OnGetMobileDeviceInfo();

        /// <summary>
        /// The application's data folder is on external storage (where a platform has one).
        /// </summary>
        public virtual bool UseExternalStorageForData
        {
            get { return false; }
        }

        /// <summary>
        /// Null until something assigns it.
        /// </summary>
        public IApplicationDataContext DataContext { get; set; }

        public virtual string DataContextFilename
        {
            get { return "data.xml"; }
        }

        public abstract RegionalHelper RegionalHelper { get; }

        /// <summary>
        /// The page type registered under the view ID for this device, or null.
        /// </summary>
        public Task<Type> FindViewTypeByID(string viewID, Assembly assembly)
        {
            return OnFindViewTypeByID(viewID, assembly);
        }

        protected abstract Task<Type> OnFindViewTypeByID(string viewid, Assembly assembly);

        public Task<PowerInfo> GetPowerInfoAsync()
        {
            return OnGetPowerInfoAsync();
        }

        protected abstract Task<PowerInfo> OnGetPowerInfoAsync();

        public abstract Version ApplicationVersion { get; }
        public abstract string SSID { get; }
        public abstract bool IsNetworkConnected { get; }
        public abstract string DeviceID { get; }
        public abstract string DeviceName { get; }
        public abstract string DeviceSKU { get; }
        public abstract string ScreenInfo { get; }
        public abstract string OS { get; }

        protected abstract IDictionary<string, object> State { get; }
        public abstract IDictionary<string, object> LocalSettings { get; }
        public abstract IDictionary<string, object> RoamingSettings { get; }

        public abstract void CopyTextToClipboard(string text);
        public abstract Task<Stream> GetErrorLog();
        public abstract Task ClearErrorLog();
        public abstract Task<Stream> CreateTemporaryFileStream();
        public abstract Task<UserInfo> GetUserInfo();
        public abstract Task<List<Contact>> GetContacts();
        public abstract Task<List<Account>> GetAccounts();
        public abstract Task<ScreenOrientationEnum> GetCurrentScreenOrientation();
        public abstract Task RequestScreenLockPrevent();
        public abstract Task ReleaseScreenLockPrevent();
    }

    /// <summary>
    /// DeviceForm is a flags enum, so a platform may report combined forms, for example Tablet |
    /// Desktop, which is 6.
    /// </summary>
    public class MobileDeviceInfo
    {
        public DeviceFormEnum DeviceForm { get; set; }
        public UserInteractionModeEnum UserInteractionMode { get; set; }
        public DevicePlatformEnum DevicePlatform { get; set; }
        /// <summary>
        /// Null when the platform cannot tell.
        /// </summary>
        public double? ScreenSize { get; set; }
        public DevicePerformanceLevelEnum DevicePerformanceLevel { get; set; }
    }
}
