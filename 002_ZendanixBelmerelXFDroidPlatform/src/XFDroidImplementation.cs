/*
 * Implements the platform abstraction on Android for a Xamarin.Forms app, and the Dependency
 * attribute registers it so shared code can resolve it. Most methods read one Android service,
 * Build property or Xamarin API and hand the answer back as an already completed Task, either from
 * async methods that never await or from a TaskCompletionSource. The only shared state is a static
 * wake lock with a nesting counter behind one lock object, so RequestScreenLockPrevent and
 * ReleaseScreenLockPrevent have to be called in matching pairs. Contact reading runs one query
 * over the contacts table, then for each row runs separate queries for names, phones, emails and
 * postal addresses, closing each cursor after reading it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Shared.Storage;
using Zendanix.Belmerel.Shared.Storage.LocalFS;
using Zendanix.Belmerel.XF;
using AndroidNet = Android.Net;
using Java.IO;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using StreamReader = System.IO.StreamReader;
using static Android.Provider.ContactsContract.CommonDataKinds;

[assembly: Dependency(typeof(Zendanix.Belmerel.XFDroidPlatform.XFDroidImplementation))]


namespace Zendanix.Belmerel.XFDroidPlatform
{
    /// <summary>
    /// Android side of IBelmerelXFPlatformAbstraction. Instances have no fields of their own and
    /// all state is static, so every instance resolved through DependencyService shares the same
    /// wake lock and power manager.
    /// </summary>
    public class XFDroidImplementation : IBelmerelXFPlatformAbstraction
    {
        /// <summary>
        /// Single wake lock shared by all callers. Null means no screen lock prevention is active.
        /// </summary>
        private static Android.OS.PowerManager.WakeLock _wakeLock = null;
        /// <summary>
        /// Counts outstanding RequestScreenLockPrevent calls. For example, two requests followed by
        /// one release leave it at 1 with the lock still held.
        /// </summary>
        private static int _wakeLock_nestlevel = 0;
        /// <summary>
        /// Guards the wake lock, its nest level and the lazy power manager, so requests and
        /// releases on different threads see a consistent count.
        /// </summary>
        private static object _wakeLock_lock = new object();
        /// <summary>
        /// Fetched from the system on the first request and reused after that.
        /// </summary>
        private static Android.OS.PowerManager _powerManager = null;

        /// <summary>
        /// The body is empty, so calling it performs no setup.
        /// </summary>
        public static void Init()
        {
        }

        #region Device
        /// <summary>
        /// Returns Build.Serial as is. The method never awaits, so the task is already complete
        /// when it returns.
        /// </summary>
        public async Task<string> GetDeviceID()
        {
            return Build.Serial;
        }

        /// <summary>
        /// Reports Build.Host, the host string recorded in the system build, as the device name.
        /// </summary>
        public async Task<string> GetDeviceName()
        {
            return Build.Host;
        }

        /// <summary>
        /// Only the manufacturer is upper-cased. For example, manufacturer "acme" and model "X1"
        /// give "ACME_X1".
        /// </summary>
        public async Task<string> GetDeviceSKU()
        {
            return $"{Build.Manufacturer.ToUpper()}_{Build.Model}";
        }

        /// <summary>
        /// ToString on the SdkInt enum yields the member name where one exists and the number
        /// otherwise, so the suffix is not always numeric.
        /// </summary>
        public async Task<string> GetOS()
        {
            return $"Android_API_{Build.VERSION.SdkInt.ToString()}";
        }

        /// <summary>
        /// Reads the default display's rotation on each call. Rotation0 maps to Portrait and
        /// Rotation180 to PortraitFlip, while Rotation90 maps to LandscapeFlip and Rotation270 to
        /// Landscape.
        /// </summary>
        public Task<ScreenOrientationEnum> GetCurrentScreenOrientation()
        {
            var result = new TaskCompletionSource<ScreenOrientationEnum>();

            var windowManager = Android.App.Application.Context.GetSystemService(Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;
            switch (rotation)
            {
                case Android.Views.SurfaceOrientation.Rotation0:
                    result.SetResult(ScreenOrientationEnum.Portrait);
                    break;
                case Android.Views.SurfaceOrientation.Rotation180:
                    result.SetResult(ScreenOrientationEnum.PortraitFlip);
                    break;
                case Android.Views.SurfaceOrientation.Rotation90:
                    result.SetResult(ScreenOrientationEnum.LandscapeFlip);
                    break;
                case Android.Views.SurfaceOrientation.Rotation270:
                    result.SetResult(ScreenOrientationEnum.Landscape);
                    break;
                default:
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

        /// <summary>
        /// Always reports AndroidPhone, whatever the hardware. GetCurrentDeviceForm is the method
        /// that distinguishes tablets and other idioms.
        /// </summary>
        public Task<DevicePlatformEnum> GetCurrentDevicePlatform()
        {
            var result = new TaskCompletionSource<DevicePlatformEnum>();
            result.SetResult(DevicePlatformEnum.AndroidPhone);
            return result.Task;
        }

        /// <summary>
        /// Always reports touch interaction.
        /// </summary>
        public Task<UserInteractionModeEnum> GetCurrentUserInteractionMode()
        {
            var result = new TaskCompletionSource<UserInteractionModeEnum>();
            result.SetResult(UserInteractionModeEnum.Touch);
            return result.Task;
        }

        /// <summary>
        /// Maps the Xamarin.Forms idiom: TV becomes IoT and Watch becomes Mini. Any idiom not
        /// listed falls back to Desktop.
        /// </summary>
        public async Task<DeviceFormEnum> GetCurrentDeviceForm()
        {
            switch (Xamarin.Forms.Device.Idiom)
            {
                case TargetIdiom.TV:
                    return DeviceFormEnum.IoT;
                case TargetIdiom.Desktop:
                    return DeviceFormEnum.Desktop;
                case TargetIdiom.Tablet:
                    return DeviceFormEnum.Tablet;
                case TargetIdiom.Phone:
                    return DeviceFormEnum.Phone;
                case TargetIdiom.Watch:
                    return DeviceFormEnum.Mini;
                default:
                    return DeviceFormEnum.Desktop;
            }
        }

        /// <summary>
        /// Computes the physical diagonal in inches from pixel counts and physical dpi. For
        /// example, a 1080x1920 screen at 400 dpi on both axes gives 2.7 by 4.8 inches, so the
        /// diagonal is sqrt(7.29 + 23.04), about 5.51.
        /// </summary>
        public Task<double?> GetCurrentScreenSize()
        {
            var result = new TaskCompletionSource<double?>();
            try
            {
                var windowManager = Android.App.Application.Context.GetSystemService(Context.WindowService).JavaCast<Android.Views.IWindowManager>();
                DisplayMetrics metrics = new DisplayMetrics();
                windowManager.DefaultDisplay.GetMetrics(metrics);

                // Xdpi and Ydpi are floats, so this division is done in floating point and keeps
                // the fractional inches.
                var widthInches = metrics.WidthPixels / metrics.Xdpi;
                var heightInches = metrics.HeightPixels / metrics.Ydpi;

                var diagonalInches = System.Math.Sqrt(
                    (widthInches * widthInches)
                    + (heightInches * heightInches));
                result.SetResult(diagonalInches);
            }
            catch
            {
                // On any failure it breaks into an attached debugger, then completes with null
                // instead of throwing to the caller.
                if (Debugger.IsAttached)
                    Debugger.Break();
                result.SetResult(null);
            }

            return result.Task;
        }

        /// <summary>
        /// Reads the sticky battery-changed broadcast. RegisterReceiver with a null receiver
        /// returns the last such Intent without registering anything, so nothing needs
        /// unregistering.
        /// </summary>
        public async Task<PowerInfo> GetPowerInfo()
        {
            var info = new PowerInfo();
            try
            {
                using (var ifilter = new IntentFilter(Intent.ActionBatteryChanged))
                using (var batteryStatus = Android.App.Application.Context.RegisterReceiver(null, ifilter))
                {
                    var level = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
                    var scale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, -1);

                    // Percentage from level and scale, rounded down. For example, level 45 with
                    // scale 50 gives 90. If both extras are missing, their -1 defaults divide to
                    // 100.
                    info.BatteryLevel = (int)System.Math.Floor(level * 100d / scale);

                    var status = batteryStatus.GetIntExtra(BatteryManager.ExtraStatus, -1);
                    var isCharging = status == (int)Android.OS.BatteryStatus.Charging || status == (int)Android.OS.BatteryStatus.Full;

                    var chargePlug = batteryStatus.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                    // The plug source is compared with each known value separately. Any other
                    // value, including the -1 default, adds no source flag.
                    if (chargePlug == (int)Android.OS.BatteryPlugged.Usb)
                        info.Status |= PowerStatusEnum.UsbCable;
                    if (chargePlug == (int)Android.OS.BatteryPlugged.Ac)
                        info.Status |= PowerStatusEnum.AcAdapter;
                    if (chargePlug == (int)Android.OS.BatteryPlugged.Wireless)
                        info.Status |= PowerStatusEnum.Wireless;

                    // The charge state adds one more flag to the plug-source flags: Charging,
                    // BatteryPower while discharging, Low for NotCharging, and
                    // PowerStatusEnum.None for Full. Unknown states add nothing.
                    switch (status)
                    {
                        case (int)Android.OS.BatteryStatus.Charging:
                            info.Status |= PowerStatusEnum.Charging;
                            break;
                        case (int)Android.OS.BatteryStatus.Discharging:
                            info.Status |= PowerStatusEnum.BatteryPower;
                            break;
                        case (int)Android.OS.BatteryStatus.NotCharging:
                            info.Status |= PowerStatusEnum.Low;
                            break;
                        case (int)Android.OS.BatteryStatus.Full:
                            info.Status |= PowerStatusEnum.None;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
            }
            // Any exception above is swallowed. The caller then gets whatever fields were filled
            // before the failure, or a default PowerInfo.
            return info;
        }

        #endregion

        #region File - System
        /// <summary>
        /// Uses a folder named after the application under external storage when the application's
        /// UseExternalStorageForData setting is on. Otherwise it uses the app-private files
        /// directory.
        /// </summary>
        public async Task<IStorageFolder> GetLocalFolder()
        {
            if (XamarinFormsApplicationBase.Current.UseExternalStorageForData)
            {
                string componentDataRootFolder = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, XamarinFormsApplicationBase.Current.ApplicationName);
                // Failure to create the folder is ignored, and a folder object for the path is
                // returned whether or not the directory now exists.
                if (!System.IO.Directory.Exists(componentDataRootFolder))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(componentDataRootFolder);
                    }
                    catch
                    {
                    }
                }
                return LocalFS.Current.GetFolderFromPath(componentDataRootFolder);
            }
            else
            {
                return LocalFS.Current.GetFolderFromPath(Android.App.Application.Context.FilesDir.Path);
            }
        }

        /// <summary>
        /// Temporary data lives in the app cache directory.
        /// </summary>
        public async Task<IStorageFolder> GetTempFolder()
        {
            return LocalFS.Current.GetFolderFromPath(Android.App.Application.Context.CacheDir.Path);
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps the handler attached only once however often this
        /// is called. Removing a handler that is not attached has no effect.
        /// </summary>
        public async Task RegisterUnhandledExceptionHandler()
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
        }

        /// <summary>
        /// The shared application decides whether the exception counts as handled. If it does not
        /// handle it, the process is ended with exit code 0.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            e.Handled = XamarinFormsApplicationBase.Current.HandleUnhandledException(e.Exception);
            if (!e.Handled)
            {
                Java.Lang.JavaSystem.Exit(0);
                e.Handled = true;
            }
        }
        #endregion

        #region User Interaction
        /// <summary>
        /// The first request creates and acquires a ScreenDim wake lock and sets the count to 1.
        /// Later requests only raise the count while the same lock stays held.
        /// </summary>
        public async Task RequestScreenLockPrevent()
        {
            lock (_wakeLock_lock)
            {
                if (_powerManager == null)
                    _powerManager = (Android.OS.PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService); //get power manager

                if (_wakeLock == null)
                {
                    _wakeLock = _powerManager.NewWakeLock(WakeLockFlags.ScreenDim, "BelmerelLock"); //set WakeLockTag
                    _wakeLock.Acquire();
                    _wakeLock_nestlevel = 1;
                }
                else
                {
                    _wakeLock_nestlevel++;
                }
            }

        }

        /// <summary>
        /// Lowers the count and releases the lock only for the last outstanding request, after
        /// which a new request creates a fresh lock. A call while no lock is held does nothing.
        /// </summary>
        public async Task ReleaseScreenLockPrevent()
        {
            lock (_wakeLock_lock)
            {
                if (_wakeLock != null)
                {
                    if (_wakeLock_nestlevel == 1)
                    {
                        _wakeLock.Release();
                        _wakeLock = null;
                        _wakeLock_nestlevel = 0;
                    }
                    else
                    {
                        _wakeLock_nestlevel--;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Buckets devices by available processors: 2 cores give Low, 4 or 5 give Good, and 6 or
        /// more give Best.
        /// </summary>
        public async Task<DevicePerformanceLevelEnum> GetDevicePerformanceLevel()
        {
            var numberCpuCores = Java.Lang.Runtime.GetRuntime().AvailableProcessors();

            if (numberCpuCores < 4)
                return DevicePerformanceLevelEnum.Low;

            if (numberCpuCores < 6)
                return DevicePerformanceLevelEnum.Good;

            return DevicePerformanceLevelEnum.Best;
        }

        /// <summary>
        /// Parses the package VersionName into System.Version. A name it cannot parse, such as
        /// "1.2-beta" or a lone "3" with too few components, becomes 0.0.0.0.
        /// </summary>
        public Task<System.Version> GetApplicationVersion()
        {
            System.Version currentVersion;
            var versionString = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;
            try
            {
                currentVersion = new System.Version(versionString);
            }
            catch
            {
                currentVersion = new System.Version(0, 0, 0, 0);
            }

            var result = new TaskCompletionSource<System.Version>();
            result.SetResult(currentVersion);
            return result.Task;
        }

        /// <summary>
        /// Returns an empty list when either coordinate part is null or no geocoder backend is
        /// present. Otherwise it asks for at most 5 addresses and tags each with the input
        /// coordinate.
        /// </summary>
        public async Task<List<GeoLocation>> GetGeolocationFromCoordinates(GeoCoordinate coordinate)
        {
            var result = new List<GeoLocation>();

            if (coordinate.Latitude == null || coordinate.Longitude == null)
                return result;

            if (Geocoder.IsPresent)
            {
                var geocoder = new Geocoder(Android.App.Application.Context);
                // The method never awaits, so this synchronous lookup runs on the caller's thread.
                var addressList = geocoder.GetFromLocation(coordinate.Latitude.Value, coordinate.Longitude.Value, 5);

                foreach (var item in addressList)
                {
                    var gl = new GeoLocation();
                    gl.Coordinate = coordinate;
                    gl.CountryName = item.CountryName;
                    gl.CountryCode = item.CountryCode;
                    gl.Region = item.AdminArea;
                    gl.District = item.SubAdminArea;
                    gl.FormattedAddress = item.GetAddressLine(0);
                    gl.Street = item.GetAddressLine(0)?.Split(',')[0].Trim();
                    gl.City = item.Locality;
                    gl.Locality = item.SubLocality;
                    gl.PostalCode = item.PostalCode;
                    result.Add(gl);
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the first account of type com.google whose name matches the platform email
        /// pattern. Returns null when there is none.
        /// </summary>
        public async Task<UserInfo> GetUserInfo()
        {
            var mgr = Android.Accounts.AccountManager.Get(Android.App.Application.Context);
            var account = mgr.GetAccountsByType("com.google")
                .Where(x => Android.Util.Patterns.EmailAddress.Matcher(x.Name).Matches())
                .FirstOrDefault();

            if (account != null)
            {
                var ui = new UserInfo();
                // Names come from the part before the @. For example, "ab.cd.ef@host" gives
                // display name "ab.cd.ef", first name "ab" and last name "cd ef". Without a dot,
                // the whole local part becomes the last name and FirstName stays unset.
                ui.DisplayName = account.Name.Split('@')[0].Trim();
                ui.LoginName = account.Name;
                if (ui.DisplayName.Contains('.'))
                {
                    var tokens = ui.DisplayName.Split('.');
                    ui.FirstName = tokens[0];
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        // LastName starts null, and string concatenation treats null as empty, so
                        // the first token goes in without a leading space. The trailing space is
                        // trimmed after the loop.
                        ui.LastName = ui.LastName + tokens[i] + " ";
                    }
                    ui.LastName = ui.LastName.Trim();
                }
                else
                    ui.LastName = ui.DisplayName;
                return ui;
            }
            return null;
        }

        /// <summary>
        /// Reads every contact sorted by display name and skips rows whose display name is empty or
        /// whitespace. Each row costs five more queries inside CreateContact, whether or not it is
        /// kept.
        /// </summary>
        public async Task<List<Contact>> GetContacts()
        {
            var contacts = new List<Contact>();

            var contactUri = ContactsContract.Contacts.ContentUri;
            var ctx = Android.App.Application.Context;
            var cr = ctx.ApplicationContext.ContentResolver;

            var cursor = cr.Query(contactUri,
                new string[] { ContactsContract.Contacts.InterfaceConsts.Id, ContactsContract.Contacts.InterfaceConsts.DisplayName, ContactsContract.Contacts.InterfaceConsts.PhotoThumbnailUri },
                null, null, ContactsContract.Contacts.InterfaceConsts.DisplayName + " ASC");

            if (cursor.Count > 0)
            {
                while (cursor.MoveToNext())
                {
                    var contact = CreateContact(cursor, ctx);
                    if (!string.IsNullOrWhiteSpace(contact.DisplayName))
                    {
                        contacts.Add(contact);
                    }
                }
            }
            // Closed after the loop, including when the cursor had no rows.
            cursor.Close();
            return contacts;
        }


        /// <summary>
        /// Builds one Contact from the current row of the contacts cursor. The row's id links the
        /// per-kind queries against the Data tables, so the cursor must already be positioned on a
        /// row.
        /// </summary>
        private Contact CreateContact(ICursor cursor, Context ctx)
        {
            var cid = GetCursorString(cursor, ContactsContract.Contacts.InterfaceConsts.Id);

            var data = new Contact
            {
                DisplayName = GetCursorString(cursor, ContactsContract.Contacts.InterfaceConsts.DisplayName),
            };

            GetStructuredName(ctx, cid, data);
            data.PhoneNumbers.AddRange(GetPhoneNumbers(ctx, cid));
            data.Emails.AddRange(GetEmails(ctx, cid));
            data.PostalAddresses.AddRange(GetPostalAddresses(ctx, cid));

            // Copies the thumbnail into a memory stream rewound to position 0. The Contact then
            // holds readable image bytes after the content stream is closed, and any failure just
            // leaves Image unset.
            var uri = GetCursorString(cursor, ContactsContract.Contacts.InterfaceConsts.PhotoThumbnailUri);
            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    using (var fileStream = Android.App.Application.Context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(uri)))
                    {
                        var imageStreamToReturn = new System.IO.MemoryStream();
                        fileStream.CopyTo(imageStreamToReturn);
                        imageStreamToReturn.Seek(0, System.IO.SeekOrigin.Begin);
                        data.Image = imageStreamToReturn;
                        fileStream.Close();
                    }
                }
                catch (System.Exception)
                {
                    // We might not have permission to access the URI or the file does not exist at the moment
                }
            }
            return data;
        }

        /// <summary>
        /// Runs two lookups on the Data table, filtered by contact id and mime type. Only the first
        /// matching row of each is used, and the fields stay unset when there is no match.
        /// </summary>
        private void GetStructuredName(Context ctx, string contactId, Contact contact)
        {
            var structuredCursor = ctx.ApplicationContext.ContentResolver.Query(
                                ContactsContract.Data.ContentUri,
                                null,
                                ContactsContract.Data.InterfaceConsts.ContactId + " = ? AND " + ContactsContract.Data.InterfaceConsts.Mimetype + " = '" + StructuredName.ContentItemType + "'",
                                new string[] { contactId },
                                null);

            if (structuredCursor.MoveToNext())
            {
                contact.FirstName = GetCursorString(structuredCursor, StructuredName.GivenName);
                contact.LastName = GetCursorString(structuredCursor, StructuredName.FamilyName);
                contact.NamePrefix = GetCursorString(structuredCursor, StructuredName.Prefix);
                contact.NameSuffix = GetCursorString(structuredCursor, StructuredName.Suffix);
            }
            structuredCursor.Close();

            var nicknameCursor = ctx.ApplicationContext.ContentResolver.Query(
                                ContactsContract.Data.ContentUri,
                                null,
                                ContactsContract.Data.InterfaceConsts.ContactId + " = ? AND " + ContactsContract.Data.InterfaceConsts.Mimetype + " = '" + Nickname.ContentItemType + "'",
                                new string[] { contactId },
                                null);
            if (nicknameCursor.MoveToNext())
            {
                contact.NickName = GetCursorString(nicknameCursor, Nickname.Name);
            }
            nicknameCursor.Close();
        }

        /// <summary>
        /// Collects every phone row of the contact. Data1 holds the number, and Type holds the
        /// numeric kind code read as text.
        /// </summary>
        private List<PhoneNumber> GetPhoneNumbers(Context ctx, string contactId)
        {
            var phonesCursor = ctx.ApplicationContext.ContentResolver.Query(
                                Phone.ContentUri,
                                null,
                                Phone.InterfaceConsts.ContactId + " = ?",
                                new string[] { contactId },
                                null);

            // Each row the lambda receives becomes one PhoneNumber with its kind mapped by
            // GetPhoneNumberKind.
            var phones = phonesCursor.ReadCursor(x =>
            {
                var number = GetCursorString(x, Phone.InterfaceConsts.Data1);
                var kind = GetCursorString(x, Phone.Type);
                return new PhoneNumber { Number = number, Kind = GetPhoneNumberKind(kind) };
            });

            // return result
            phonesCursor.Close();
            return phones.ToList();
        }

        /// <summary>
        /// Follows the same pattern as GetPhoneNumbers against the email table. The cursor variable
        /// keeps the name phonesCursor here too.
        /// </summary>
        private List<EmailAddress> GetEmails(Context ctx, string contactId)
        {
            var phonesCursor = ctx.ApplicationContext.ContentResolver.Query(
                                Email.ContentUri,
                                null,
                                Email.InterfaceConsts.ContactId + " = ?",
                                new string[] { contactId },
                                null);

            var emails = phonesCursor
                .ReadCursor(x =>
                {
                    var email = GetCursorString(x, Email.InterfaceConsts.Data1);
                    var kind = GetCursorString(x, Email.Type);
                    return new EmailAddress { Email = email, Kind = GetEmailAddressKind(kind) };
                })
                .ToList();

            // return result
            phonesCursor.Close();
            return emails;
        }

        /// <summary>
        /// Produces one PostalAddress per structured-postal row, with street, city, country,
        /// postcode, PO box and mapped kind.
        /// </summary>
        private List<PostalAddress> GetPostalAddresses(Context ctx, string contactId)
        {
            var postalCursor = ctx.ApplicationContext.ContentResolver.Query(
                            StructuredPostal.ContentUri,
                            null,
                            StructuredPostal.InterfaceConsts.ContactId + " = ?",
                            new string[] { contactId },
                            null);

            var postalAddresses = postalCursor
                .ReadCursor(x =>
                {
                    var city = GetCursorString(x, StructuredPostal.City);
                    var address = GetCursorString(x, StructuredPostal.Street);
                    var country = GetCursorString(x, StructuredPostal.Country);
                    var postcode = GetCursorString(x, StructuredPostal.Postcode);
                    var pobox = GetCursorString(x, StructuredPostal.Pobox);
                    var kind = GetCursorString(x, StructuredPostal.Type);
                    return new PostalAddress { StreetAddress = address, City = city, Country = country, PostCode = postcode, POBox = pobox, Kind = GetPostalAddressKind(kind) };
                })
                .ToList();

            // return result
            postalCursor.Close();
            return postalAddresses;
        }

        /// <summary>
        /// Kind codes arrive as strings from GetString. "1" means Home and "2" means Work, and
        /// anything else, including null, becomes Other.
        /// </summary>
        private PostalAddressKind GetPostalAddressKind(string kind)
        {
            switch (kind)
            {
                case "1":
                    return PostalAddressKind.Home;
                case "2":
                    return PostalAddressKind.Work;
                default:
                    return PostalAddressKind.Other;
            }
        }

        /// <summary>
        /// Same code mapping as postal addresses: "1" is Home, "2" is Work, and anything else is
        /// Other.
        /// </summary>
        private EmailAddressKind GetEmailAddressKind(string kind)
        {
            switch (kind)
            {
                case "1":
                    return EmailAddressKind.Home;
                case "2":
                    return EmailAddressKind.Work;
                default:
                    return EmailAddressKind.Other;
            }
        }

        /// <summary>
        /// Here "2" means Mobile and "3" means Work, unlike the email and postal mappings where "2"
        /// is Work.
        /// </summary>
        private PhoneNumberKind GetPhoneNumberKind(string kind)
        {
            switch (kind)
            {
                case "1":
                    return PhoneNumberKind.Home;
                case "2":
                    return PhoneNumberKind.Mobile;
                case "3":
                    return PhoneNumberKind.Work;
                default:
                    return PhoneNumberKind.Other;
            }
        }

        /// <summary>
        /// Looks the column up by name on each call. Callers must pass a column that is present in
        /// the cursor's projection, because GetColumnIndex returns -1 for an absent one.
        /// </summary>
        private string GetCursorString(ICursor cursor, string key)
        {
            return cursor.GetString(cursor.GetColumnIndex(key));
        }

        /// <summary>
        /// Lists every account on the device. Only the name is copied, and every entry is tagged
        /// AccountKind.Other.
        /// </summary>
        public async Task<List<Account>> GetAccounts()
        {
            var result = new List<Account>();
            var accounts = Android.Accounts.AccountManager.Get(Android.App.Application.Context).GetAccounts();
            result.AddRange(accounts.Select(x => new Account { Name = x.Name, Kind = AccountKind.Other }));
            return result;
        }

        /// <summary>
        /// Opens the URL from the request through the Xamarin.Essentials Browser.
        /// </summary>
        public async Task StartWebBrowser(WebBrowserRequestArgs args)
        {
            await Xamarin.Essentials.Browser.OpenAsync(args.Url);
        }

        public async Task ShowMessageBox(Xamarin.Forms.Page page, string caption, string message, string buttoncaption)
        {
            await page.DisplayAlert(caption, message, buttoncaption);
        }

        /// <summary>
        /// This overload completes with true when the accept button is chosen and false for cancel.
        /// </summary>
        public async Task<bool> ShowMessageBox(Xamarin.Forms.Page page, string caption, string message, string acceptcaption, string cancelcaption)
        {
            return await page.DisplayAlert(caption, message, acceptcaption, cancelcaption);
        }

        /// <summary>
        /// Always completes with null without reading any network information.
        /// </summary>
        public Task<string> GetSSID()
        {
            return Task.FromResult<string>(null);
        }
    }
}
