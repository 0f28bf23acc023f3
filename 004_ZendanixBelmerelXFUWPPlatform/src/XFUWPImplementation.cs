/*
 * Implements the platform abstraction that shared Xamarin.Forms code calls on UWP, and registers
 * it with the Xamarin.Forms DependencyService through the assembly attribute. Each request is
 * answered by querying a Windows Runtime API (device information, display information, application
 * data folders, battery report, contact store, user profile, map services or network information)
 * and translating the result into the shared types. Most methods keep no state between calls. The
 * display request and its counter are shared state: the screen-lock prevent and release methods
 * change them under one lock on the application's UI task scheduler. The unhandled-exception
 * handler forwards Windows errors to the running application base, which decides whether they
 * count as handled.
 */
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Shared.Storage;
using Zendanix.Belmerel.Shared.Storage.LocalFS;
using Zendanix.Belmerel.XF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Contacts;
using Windows.Devices.Geolocation;
using Windows.Networking.Connectivity;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Services.Maps;
using Windows.System;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Xamarin.Forms;
using Contact = Zendanix.Belmerel.Mobile.UserAccountData.Contact;

[assembly: Dependency(typeof(Zendanix.Belmerel.XFUWPPlatform.XFUWPImplementation))]

namespace Zendanix.Belmerel.XFUWPPlatform
{
    /// <summary>
    /// Every interface member returns a Task. Methods with nothing to await either run as async
    /// methods that complete synchronously or hand back a TaskCompletionSource or Task.FromResult
    /// whose result is already set, so callers get a finished task.
    /// </summary>
    public class XFUWPImplementation : IBelmerelXFPlatformAbstraction
    {
        public static void Init()
        {
            var uIViewSettings = UIViewSettings.GetForCurrentView();
        }

        public async Task<string> GetDeviceID()
        {
            // Id is a Guid taken from the EAS client device information, and ToString renders it
            // in the hyphenated 36-character form.
            var deviceInfo = new EasClientDeviceInformation();
            return deviceInfo.Id.ToString();
        }

        public async Task<string> GetDeviceName()
        {
            return new EasClientDeviceInformation().FriendlyName;
        }

        public async Task<string> GetDeviceSKU()
        {
            return new EasClientDeviceInformation().SystemSku;
        }


        public async Task<DevicePerformanceLevelEnum> GetDevicePerformanceLevel()
        {
            // No measurement is made here; every device reports the Medium level.
            return DevicePerformanceLevelEnum.Medium;
        }

        public async Task<string> GetOS()
        {
            return new EasClientDeviceInformation().OperatingSystem;
        }

        private object _deviceID_lock = new object();

        public Task<ScreenOrientationEnum> GetCurrentScreenOrientation()
        {
            // The result is set before the task is returned, so awaiting it never suspends.
            TaskCompletionSource<ScreenOrientationEnum> v = new TaskCompletionSource<ScreenOrientationEnum>();

            var orientation = Windows.Graphics.Display.DisplayInformation.GetForCurrentView().CurrentOrientation;

            switch (orientation)
            {
                case Windows.Graphics.Display.DisplayOrientations.Landscape:
                    v.SetResult(ScreenOrientationEnum.Landscape);
                    break;
                case Windows.Graphics.Display.DisplayOrientations.LandscapeFlipped:
                    v.SetResult(ScreenOrientationEnum.LandscapeFlipped);
                    break;
                case Windows.Graphics.Display.DisplayOrientations.Portrait:
                    v.SetResult(ScreenOrientationEnum.Portrait);
                    break;
                case Windows.Graphics.Display.DisplayOrientations.PortraitFlipped:
                    v.SetResult(ScreenOrientationEnum.PortraitFlipped);
                    break;
                // None, and any value not listed such as a combination of orientation flags,
                // becomes Unknown.
                case Windows.Graphics.Display.DisplayOrientations.None:
                default:
                    v.SetResult(ScreenOrientationEnum.Unknown);
                    break;
            }

            return v.Task;
        }

        public Task<string> GetScreenInfo()
        {
            TaskCompletionSource<string> v = new TaskCompletionSource<string>();
            v.SetResult("(not implemented)");
            return v.Task;
        }

        public Task<Zendanix.Belmerel.Shared.DevicePlatformEnum> GetCurrentDevicePlatform()
        {
            TaskCompletionSource<Zendanix.Belmerel.Shared.DevicePlatformEnum> v = new TaskCompletionSource<Zendanix.Belmerel.Shared.DevicePlatformEnum>();
            // Reports Win32 on every device this implementation runs on, without checking the
            // device family.
            v.SetResult(Zendanix.Belmerel.Shared.DevicePlatformEnum.Win32);
            return v.Task;
        }

        public async Task<UserInteractionModeEnum> GetCurrentUserInteractionMode()
        {
            var mode = UIViewSettings.GetForCurrentView().UserInteractionMode;
            switch (mode)
            {
                case UserInteractionMode.Mouse:
                    {
                        return UserInteractionModeEnum.Mouse;
                    }
                case UserInteractionMode.Touch:
                    {
                        return UserInteractionModeEnum.Touch;
                    }
                // Any mode other than Mouse or Touch is reported as Mouse.
                default:
                    {
                        return UserInteractionModeEnum.Mouse;
                    }
            }
        }

        /// <summary>
        /// Guards _dispReq and _reqCount so that overlapping prevent and release calls see a
        /// consistent count.
        /// </summary>
        private object _dispReq_lock = new object();

        Windows.System.Display.DisplayRequest _dispReq;
        /// <summary>
        /// Number of outstanding screen-lock prevent requests that have not been released yet.
        /// </summary>
        int _reqCount;

        public async Task<DeviceFormEnum> GetCurrentDeviceForm()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Desktop:
                    return DeviceFormEnum.DesktopPC;
                case TargetIdiom.Phone:
                    return DeviceFormEnum.MobilePhone;
                case TargetIdiom.Tablet:
                    return DeviceFormEnum.Tablet;
                case TargetIdiom.TV:
                    return DeviceFormEnum.SmartTV;
                case TargetIdiom.Watch:
                    return DeviceFormEnum.Watch;
            }
            // Any idiom not matched above, such as an unsupported one, is reported as a desktop
            // PC.
            return DeviceFormEnum.DesktopPC;
        }

        public Task<double?> GetCurrentScreenSize()
        {
            TaskCompletionSource<double?> v = new TaskCompletionSource<double?>();
            var displayInformation = Windows.Graphics.Display.DisplayInformation.GetForCurrentView();
            // DiagonalSizeInInches is null when Windows cannot tell the physical size, and that
            // null is passed through to the caller.
            v.SetResult(displayInformation.DiagonalSizeInInches);
            return v.Task;
        }

        public async Task<PowerInfo> GetPowerInfo()
        {
            PowerInfo v = new PowerInfo();
            var battery = Windows.Devices.Power.Battery.AggregateBattery.GetReport();
            if (battery.RemainingCapacityInMilliwattHours != null && battery.FullChargeCapacityInMilliwattHours != null)
            {
                // Remaining capacity as a truncated percentage of full capacity: 30000 of 40000
                // mWh gives 0.75 * 100 = 75, and 29999 of 40000 gives 74.9975, which truncates to
                // 74.
                v.BatteryLevel = (int)((((double)battery.RemainingCapacityInMilliwattHours) / ((double)battery.FullChargeCapacityInMilliwattHours)) * 100.0);
            }
            else
            {
                // Used when either capacity is unavailable, for example on a device without a
                // battery.
                v.BatteryLevel = null;
            }
            // Status is a flags value. Each known battery state sets its state flag together with
            // BatteryAvailable, a device without a battery runs on main power, and any other value
            // leaves Status null.
            switch (battery.Status)
            {
                case Windows.System.Power.BatteryStatus.Charging:
                    v.Status |= PowerStatusEnum.Charging | PowerStatusEnum.BatteryAvailable;
                    break;
                case Windows.System.Power.BatteryStatus.Discharging:
                    v.Status |= PowerStatusEnum.Discharging | PowerStatusEnum.BatteryAvailable;
                    break;
                case Windows.System.Power.BatteryStatus.Idle:
                    v.Status |= PowerStatusEnum.Idle | PowerStatusEnum.BatteryAvailable;
                    break;
                case Windows.System.Power.BatteryStatus.NotPresent:
                    v.Status |= PowerStatusEnum.MainPower;
                    break;
                default:
                    v.Status = null;
                    break;
            }

            return v;
        }

        public async Task<IStorageFolder> GetLocalFolder()
        {
            // Wraps the package's local application data path in the shared LocalFS folder
            // abstraction.
            return LocalFS.Current.GetFolderFromPath(Windows.Storage.ApplicationData.Current.LocalFolder.Path);
        }

        public async Task<IStorageFolder> GetTempFolder()
        {
            // Same as the local folder, but for the package's temporary folder, whose contents
            // Windows may clear.
            return LocalFS.Current.GetFolderFromPath(Windows.Storage.ApplicationData.Current.TemporaryFolder.Path);
        }

        public async Task RegisterUnhandledExceptionHandler()
        {
            // Detaching before attaching keeps the handler from being subscribed twice when
            // registration runs more than once; detaching a handler that is not attached has no
            // effect.
            Windows.UI.Xaml.Application.Current.UnhandledException -= Application_UnhandledException;
            Windows.UI.Xaml.Application.Current.UnhandledException += Application_UnhandledException;
        }

        private void Application_UnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            // The current Xamarin.Forms application must derive from BelmerelApplicationBase, or
            // this cast throws. Its return value decides whether Windows treats the exception as
            // handled.
            e.Handled = ((BelmerelApplicationBase)XamarinFormsApplicationBase.Current).HandleUnhandledException(e.Exception);
        }

        public async Task RequestScreenLockPrevent()
        {
            // The work is queued on the application's UI task scheduler, and awaiting it completes
            // only after the counter has been updated.
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        lock (_dispReq_lock)
                        {
                            // Created on the first request and kept for all later requests and
                            // releases.
                            if (_dispReq == null)
                                _dispReq = new Windows.System.Display.DisplayRequest();

                            // Only the first outstanding request activates the display request.
                            // For example, two prevent calls raise the count to 2 but call
                            // RequestActive once.
                            if (_reqCount == 0)
                                _dispReq.RequestActive();

                            _reqCount++;
                        }
                    }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, BelmerelApplicationBase.Current.UITaskScheduler);
        }

        public async Task ReleaseScreenLockPrevent()
        {
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        lock (_dispReq_lock)
                        {
                            // A release with no outstanding request is ignored, so the counter
                            // never goes below zero.
                            if (_reqCount == 0 || _dispReq == null)
                                return;

                            // Only the last outstanding release deactivates the request. With a
                            // count of 2, the first release only lowers it to 1 and the screen
                            // stays on until the second.
                            if (_reqCount == 1)
                                _dispReq.RequestRelease();

                            _reqCount--;
                        }
                    }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, BelmerelApplicationBase.Current.UITaskScheduler);
        }

        public Task<Version> GetApplicationVersion()
        {
            // Builds a System.Version from the four parts of the package identity's version.
            Version v = new Version(Windows.ApplicationModel.Package.Current.Id.Version.Major, Windows.ApplicationModel.Package.Current.Id.Version.Minor, Windows.ApplicationModel.Package.Current.Id.Version.Build, Windows.ApplicationModel.Package.Current.Id.Version.Revision);
            TaskCompletionSource<Version> tcs = new TaskCompletionSource<Version>();
            tcs.SetResult(v);
            return tcs.Task;
        }

        public async Task<List<GeoLocation>> GetGeolocationFromCoordinates(GeoCoordinate coordinate)
        {
            List<GeoLocation> ret = new List<GeoLocation>();
            // When either coordinate is missing, an empty list is returned without contacting the
            // map service.
            if (coordinate.Latitude == null || coordinate.Longitude == null)
                return ret;

            // The service token is set from the application's maps key before every query.
            MapService.ServiceToken = XamarinFormsApplicationBase.Current.GetMapsKey();

            // The location to query.
            BasicGeoposition position = new BasicGeoposition();
            // Both values are known to be non-null here because of the check above.
            position.Latitude = (double)coordinate.Latitude;
            position.Longitude = (double)coordinate.Longitude;

            // Reverse geocode the specified geographic location.
            MapLocationFinderResult result = await MapLocationFinder.FindLocationsAtAsync(
                new Geopoint(position));

            // If the query returns results, collect the address of each location.
            if (result.Status == MapLocationFinderStatus.Success)
            {
                // Each returned location becomes one GeoLocation. It carries the input coordinate,
                // not the coordinate of the location found.
                foreach (MapLocation location in result.Locations)
                {
                    GeoLocation loc = new GeoLocation();
                    loc.Coordinate = coordinate;
                    loc.CountryName = location.Address.Country;
                    loc.CountryCode = location.Address.CountryCode;
                    loc.Region = location.Address.Region;
                    loc.District = location.Address.District;
                    loc.FormattedAddress = location.Address.FormattedAddress;
                    // Street and number are joined with a space, so "Main St" and "5" give "Main
                    // St 5".
                    loc.Street = location.Address.Street + " " + location.Address.StreetNumber;
                    loc.City = location.Address.Town;
                    loc.Locality = location.Address.Neighborhood;
                    loc.PostalCode = location.Address.PostCode;

                    ret.Add(loc);
                }

            }

            return ret;
        }

        public async Task<UserInfo> GetUserInfo()
        {
            UserInfo ret = new UserInfo();

            if (Debugger.IsAttached)
                Debugger.Break();

            // Only locally authenticated local users are queried, and the first one found is used;
            // with none, an empty UserInfo is returned.
            var users = await User.FindAllAsync(UserType.LocalUser, UserAuthenticationStatus.LocallyAuthenticated);

            var user = users.FirstOrDefault();
            if (user != null)
            {
                ret.DisplayName = (string)await user.GetPropertyAsync(KnownUserProperties.DisplayName);
                ret.FirstName = (string)await user.GetPropertyAsync(KnownUserProperties.FirstName);
                ret.LastName = (string)await user.GetPropertyAsync(KnownUserProperties.LastName);
                // The login name is filled from the user's domain name property.
                ret.LoginName = (string)await user.GetPropertyAsync(KnownUserProperties.DomainName);

                {
                    // The picture is copied into a memory stream that is rewound to the start and
                    // handed to the caller, who owns it from then on; only the source stream is
                    // disposed here.
                    var memoryStream = new MemoryStream();
                    using (var pictureStream = await (await user.GetPictureAsync(Windows.System.UserPictureSize.Size424x424)).OpenReadAsync())
                    {
                        pictureStream.AsStreamForRead().CopyTo(memoryStream);
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        ret.UserPicture = memoryStream;
                    }
                }
            }

            return ret;
        }

        public async Task<List<Contact>> GetContacts()
        {
            List<Contact> contacts = new List<Contact>();

            //Request a ContactStore to get access to the other functions
            ContactStore contactStore = await ContactManager.RequestStoreAsync();

            if (contactStore != null)
            {
                // Called without arguments, this returns every contact the store exposes to the
                // app.
                var conts = await contactStore.FindContactsAsync();

                foreach (var con in conts)
                {
                    var contact = new Contact();

                    contact.DisplayName = con.DisplayName;
                    contact.FirstName = con.FirstName;
                    contact.LastName = con.LastName;
                    contact.NickName = con.Nickname;
                    contact.NamePrefix = con.HonorificNamePrefix;
                    contact.NameSuffix = con.HonorificNameSuffix;
                    // Only the first birthday entry is used, and a date is set only when year,
                    // month and day are all present. Month and day are unsigned and cast to int
                    // for DateTime.
                    var bday = con.ImportantDates.FirstOrDefault(x => x.Kind == ContactDateKind.Birthday);
                    if (bday != null)
                    {
                        if (bday.Year != null && bday.Month != null && bday.Day != null)
                            contact.Birthday = new DateTime(bday.Year.Value, (int)bday.Month.Value, (int)bday.Day.Value);
                    }

                    foreach (var phone in con.Phones)
                    {
                        contact.PhoneNumbers.Add(new PhoneNumber { Number = phone.Number, Kind = GetPhoneNumberKind(phone.Kind) });
                    }
                    foreach (var email in con.Emails)
                    {
                        contact.Emails.Add(new EmailAddress { Email = email.Address, Kind = GetEmailAddressKind(email.Kind) });
                    }
                    foreach (var address in con.Addresses)
                    {
                        var postaddress = new PostalAddress();
                        postaddress.StreetAddress = address.StreetAddress;
                        postaddress.City = address.Locality;
                        postaddress.Country = address.Country;
                        postaddress.PostCode = address.PostalCode;
                        // The Windows contact address has no PO box field, so this is always null.
                        postaddress.POBox = null;
                        postaddress.Description = address.Description;
                        postaddress.Kind = GetPostalAddressKind(address.Kind);

                        contact.PostalAddresses.Add(postaddress);
                    }
                    // The contact picture is copied into a memory stream the same way, so the
                    // Contact owns a stream that does not depend on the contact store.
                    if (con.SourceDisplayPicture != null)
                    {
                        using (var x = await con.SourceDisplayPicture.OpenReadAsync())
                        {
                            using (var stream = x.AsStream())
                            {
                                var memoryStream = new MemoryStream();
                                stream.CopyTo(memoryStream);

                                // Rewind the stream to the beginning. Thumbnail users, like XAML Image, will start
                                // reading the stream at the current position.
                                memoryStream.Seek(0, SeekOrigin.Begin);

                                contact.Image = memoryStream;
                                stream.Close();
                            }
                        }
                    }

                    contacts.Add(contact);
                }

                // A store with no contacts yields an empty list here.
                return contacts;
            }
            else
            {
                // A null result, as opposed to an empty list, tells callers that no contact store
                // was obtained.
                return null;
            }
        }

        /// <summary>
        /// Maps Windows address kinds onto the shared kinds: Home becomes Private, Work becomes
        /// Office, and Other becomes Unknown.
        /// </summary>
        private PostalAddressKind GetPostalAddressKind(ContactAddressKind kind)
        {
            switch (kind)
            {
                case ContactAddressKind.Other:
                    return PostalAddressKind.Unknown;
                case ContactAddressKind.Home:
                    return PostalAddressKind.Private;
                case ContactAddressKind.Work:
                    return PostalAddressKind.Office;
            }
            // Any address kind not listed above also becomes Unknown.
            return PostalAddressKind.Unknown;
        }

        /// <summary>
        /// Personal email becomes Private and Work stays Work; every other kind becomes Unknown.
        /// </summary>
        private EmailAddressKind GetEmailAddressKind(ContactEmailKind kind)
        {
            switch (kind)
            {
                case ContactEmailKind.Other:
                    return EmailAddressKind.Unknown;
                case ContactEmailKind.Personal:
                    return EmailAddressKind.Private;
                case ContactEmailKind.Work:
                    return EmailAddressKind.Work;
            }
            return EmailAddressKind.Unknown;
        }

        /// <summary>
        /// Home numbers become Private and Work numbers become Office; Other and any unlisted kind
        /// fall through to Unknown.
        /// </summary>
        private PhoneNumberKind GetPhoneNumberKind(ContactPhoneKind kind)
        {
            switch (kind)
            {
                case ContactPhoneKind.Home:
                    return PhoneNumberKind.Private;
                case ContactPhoneKind.Mobile:
                    return PhoneNumberKind.Mobile;
                case ContactPhoneKind.Work:
                    return PhoneNumberKind.Office;
                case ContactPhoneKind.Other:
                default:
                    return PhoneNumberKind.Unknown;
            }
        }

        public async Task<List<Account>> GetAccounts()
        {
            throw new NotImplementedException("Not implemented at UWP.");
        }

        public async Task StartWebBrowser(WebBrowserRequestArgs args)
        {
            // Opens the URL through Xamarin.Essentials with its default launch mode and completes
            // once the launch request returns.
            await Xamarin.Essentials.Browser.OpenAsync(args.Url);
        }

        public async Task ShowMessageBox(Xamarin.Forms.Page page, string caption, string message, string buttoncaption)
        {
            var dialog = new MessageDialog(message, caption);

            // The dialog has a single button, and the task completes when the user closes the
            // dialog.
            dialog.Commands.Add(new UICommand { Label = buttoncaption, Id = MessageResult.Ok });
            await dialog.ShowAsync();
        }

        public async Task<bool> ShowMessageBox(Xamarin.Forms.Page page, string caption, string message, string acceptcaption, string cancelcaption)
        {
            var dialog = new MessageDialog(message, caption);

            // Accept is added first, so it is the dialog's first command.
            dialog.Commands.Add(new UICommand { Label = acceptcaption, Id = MessageResult.Accept });
            dialog.Commands.Add(new UICommand { Label = cancelcaption, Id = MessageResult.Cancel });
            var r = await dialog.ShowAsync();

            // The command Id is typed as object, so its type is checked before the cast. Any other
            // outcome, including choosing the cancel button, returns false.
            if (r.Id is MessageResult && (MessageResult)r.Id == MessageResult.Accept)
                return true;


            return false;
        }

        public Task<string> GetSSID()
        {
            // The profile is null when there is no internet connection; the SSID is returned only
            // when that connection goes over WLAN.
            var icp = NetworkInformation.GetInternetConnectionProfile();
            if (icp != null && icp.IsWlanConnectionProfile)
            {
                return Task.FromResult<string>(icp.WlanConnectionProfileDetails.GetConnectedSsid());
            }
            // No connection, or a connection that does not go over WLAN, such as Ethernet, yields
            // a null SSID.
            return Task.FromResult<string>(null);
        }
    }
}
