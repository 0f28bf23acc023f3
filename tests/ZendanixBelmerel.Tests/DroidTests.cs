/*
 * Drives the Android platform layer of the app against a stub Android device whose static
 * AndroidDevice fields stand in for the build, display, battery, accounts, content providers, wake
 * locks and activity results. Each test sets those fields, starts a fresh TestApp or a subclass,
 * and then reads the values through the app or through the platform service taken from the Forms
 * DependencyService. The AndroidDevice fields are static and shared by every test here, so tests
 * reset the parts they read, and the ones that change global answers restore them in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Stub;
using Android.Util;
using Android.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xamarin.Forms.Internals;
using Xunit;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.XFDroidPlatform;
using Android.Provider;
using static Android.Provider.ContactsContract;
using static Android.Provider.ContactsContract.CommonDataKinds;
using DroidAccount = Android.Accounts.Account;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// Turns on external storage, so LocalFolder should move to a folder named after the app under
    /// the external storage directory.
    /// </summary>
    public class ExternalStorageApp : TestApp
    {
        public override bool UseExternalStorageForData => true;
    }

    /// <summary>
    /// Supplies the file provider authority that becomes the host of the shared content URIs;
    /// without it sharing fails.
    /// </summary>
    public class SharingApp : TestApp
    {
        public override string GetAndroidFileProviderAuthorityName() => "app.files";
    }

    public class DroidTests
    {
        /// <summary>
        /// Fetched again on every access, so it returns whatever global instance is registered at
        /// the time of the call.
        /// </summary>
        static IBelmerelXFPlatformAbstraction Platform => DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance);

        /// <summary>
        /// Pairs alternate key and value; a repeated key keeps its last value.
        /// </summary>
        static Dictionary<string, string> Row(params string[] pairs)
        {
            var row = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                row[pairs[i]] = pairs[i + 1];
            return row;
        }

        /// <summary>
        /// Replaces every row of the provider at that URI, keyed by the URI's text.
        /// </summary>
        static void Table(Android.Net.Uri uri, params Dictionary<string, string>[] rows)
        {
            AndroidDevice.Providers[uri.ToString()] = rows.ToList();
        }

        [Fact]
        public async Task DeviceIdentityAndKindComeFromTheBuildTheDisplayAndTheIdiom()
        {
            var app = TestApp.Start<TestApp>();
            Build.Serial = "R58M40";
            Build.Host = "pixel-host";
            Build.Manufacturer = "google";
            Build.Model = "Pixel 5";
            Build.VERSION.SdkInt = (BuildVersionCodes)30;
            AndroidDevice.Processors = 8;
            AndroidDevice.VersionName = "2.1.0.7";
            AndroidDevice.Metrics = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Xdpi = 420, Ydpi = 420 };
            AndroidDevice.Rotation = SurfaceOrientation.Rotation90;
            app.Initialize();

            // SKU is the upper-cased manufacturer joined to the model with an underscore; the OS
            // text ends with the SDK level.
            Assert.Equal(new[] { "R58M40", "pixel-host", "GOOGLE_Pixel 5", "Android_API_30" }, new[] { app.DeviceID, app.DeviceName, app.DeviceSKU, app.OS });
            Assert.Equal(DevicePlatformEnum.AndroidPhone, app.CurrentDevicePlatform);
            Assert.Equal(DeviceFormEnum.Phone, app.CurrentDeviceForm);
            Assert.Equal(UserInteractionModeEnum.Touch, await Platform.GetCurrentUserInteractionMode());
            // Eight processors give Best, four Good and two Low.
            Assert.Equal(DevicePerformanceLevelEnum.Best, await Platform.GetDevicePerformanceLevel());
            Assert.Equal(new Version(2, 1, 0, 7), app.ApplicationVersion);
            // 6.14 is the diagonal in inches: sqrt(1080² + 2340²) / 420 ≈ 2577.2 / 420 ≈ 6.136,
            // checked to two decimals.
            Assert.Equal(6.14, (await Platform.GetCurrentScreenSize()).Value, 2);
            // Rotation90 maps to LandscapeFlip; the loop below expects Portrait for 0,
            // PortraitFlip for 180 and Landscape for 270.
            Assert.Equal(ScreenOrientationEnum.LandscapeFlip, await app.GetCurrentScreenOrientation());

            Device.SetIdiom(TargetIdiom.Tablet);
            Assert.Equal(DeviceFormEnum.Tablet, await Platform.GetCurrentDeviceForm());
            AndroidDevice.Processors = 4;
            Assert.Equal(DevicePerformanceLevelEnum.Good, await Platform.GetDevicePerformanceLevel());
            AndroidDevice.Processors = 2;
            Assert.Equal(DevicePerformanceLevelEnum.Low, await Platform.GetDevicePerformanceLevel());
            AndroidDevice.VersionName = "2.1 beta";
            Assert.Equal(new Version(0, 0, 0, 0), app.ApplicationVersion);
            var orientations = new List<ScreenOrientationEnum>();
            foreach (var rotation in new[] { SurfaceOrientation.Rotation0, SurfaceOrientation.Rotation180, SurfaceOrientation.Rotation270 })
            {
                AndroidDevice.Rotation = rotation;
                orientations.Add(await app.GetCurrentScreenOrientation());
            }
            Assert.Equal(new[] { ScreenOrientationEnum.Portrait, ScreenOrientationEnum.PortraitFlip, ScreenOrientationEnum.Landscape }, orientations);
        }

        static void Battery(int level, int scale, BatteryStatus status, int plugged)
        {
            AndroidDevice.StickyBroadcasts = new List<Intent>
            {
                new Intent(Intent.ActionBatteryChanged).PutExtra(BatteryManager.ExtraLevel, level).PutExtra(BatteryManager.ExtraScale, scale)
                    .PutExtra(BatteryManager.ExtraStatus, (int)status).PutExtra(BatteryManager.ExtraPlugged, plugged)
            };
        }

        [Fact]
        public async Task PowerInfoCombinesThePlugAndChargeFlagsOfTheBatteryBroadcast()
        {
            var app = TestApp.Start<TestApp>();

            Battery(45, 50, BatteryStatus.Charging, (int)BatteryPlugged.Usb);
            var info = await app.GetPowerInfoAsync();
            // Level 45 on a scale of 50 is reported as 90 percent.
            Assert.Equal(90, info.BatteryLevel);
            // Plug type and charging state are separate flags combined in one value.
            Assert.Equal(PowerStatusEnum.UsbCable | PowerStatusEnum.Charging, info.Status);

            Battery(100, 100, BatteryStatus.Full, (int)BatteryPlugged.Ac);
            // A full battery on AC reports only the adapter flag, without Charging.
            Assert.Equal(PowerStatusEnum.AcAdapter, (await app.GetPowerInfoAsync()).Status);
            Battery(30, 100, BatteryStatus.Discharging, 0);
            Assert.Equal(PowerStatusEnum.BatteryPower, (await app.GetPowerInfoAsync()).Status);

            // Without the sticky broadcast the info keeps its defaults.
            AndroidDevice.StickyBroadcasts = new List<Intent>();
            info = await app.GetPowerInfoAsync();
            Assert.Null(info.BatteryLevel);
            Assert.Equal(PowerStatusEnum.None, info.Status);
        }

        [Fact]
        public void LocalAndTempFoldersAreTheAppsFilesAndCacheOrExternalStorage()
        {
            var app = TestApp.Start<TestApp>();
            Assert.Equal(Android.App.Application.Context.FilesDir.Path, app.LocalFolder.FullPath);
            Assert.Equal(Android.App.Application.Context.CacheDir.Path, app.TempFolder.FullPath);

            var external = TestApp.Start<ExternalStorageApp>();
            string folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, external.ApplicationName);
            Assert.Equal(folder, external.LocalFolder.FullPath);
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public async Task UnhandledExceptionIsLoggedAndMarksTheAppFailed()
        {
            var app = TestApp.Start<TestApp>();
            // Clears the flag and the log left by earlier runs, and resets the exit status, so the
            // checks below can only be met by this exception.
            await app.ClearAppFailedFlag();
            await app.ClearErrorLog();
            AndroidDevice.ExitStatus = null;
            app.Initialize();

            // True means the raised exception was marked handled.
            Assert.True(AndroidEnvironment.RaiseUnhandledException(new InvalidOperationException("disk on fire")));

            // The app exits with status 0 after logging.
            Assert.Equal(0, AndroidDevice.ExitStatus);
            Assert.True(await app.DidAppFailed());
            string log = "";
            // Polls up to 100 times, 20 ms apart, because the log text may appear after the
            // handler returns; a missing log counts as empty.
            for (int i = 0; i < 100 && !log.Contains("disk on fire"); i++)
            {
                await Task.Delay(20);
                using (var stream = await app.GetErrorLog())
                    log = stream == null ? "" : new StreamReader(stream).ReadToEnd();
            }
            Assert.Contains("InvalidOperationException: disk on fire", log);
        }

        [Fact]
        public async Task NestedScreenLockRequestsKeepOneWakeLockUntilTheLastRelease()
        {
            TestApp.Start<TestApp>();
            await Platform.RequestScreenLockPrevent();
            await Platform.RequestScreenLockPrevent();
            await Platform.ReleaseScreenLockPrevent();
            // Two requests and one release still leave one wake lock held under the library's tag.
            Assert.Equal(new[] { "BelmerelLock" }, AndroidDevice.HeldWakeLocks);

            await Platform.ReleaseScreenLockPrevent();
            // The extra release after the lock is gone must not throw or leave a lock behind.
            await Platform.ReleaseScreenLockPrevent();
            Assert.Empty(AndroidDevice.HeldWakeLocks);
        }

        [Fact]
        public async Task ReverseGeocodingGivesTheNearestAddresses()
        {
            TestApp.Start<TestApp>();
            var place = (await Platform.GetGeolocationFromCoordinates(new GeoCoordinate { Latitude = 52.5163, Longitude = 13.3777 }))[0];

            Assert.Equal(new[] { "Pariser Platz 1", "10117", "Berlin", "Mitte", "Berlin", "Berlin", "Germany", "DE" },
                new[] { place.Street, place.PostalCode, place.City, place.Locality, place.District, place.Region, place.CountryName, place.CountryCode });
            // Street first, then postal code with city, then country, joined by commas.
            Assert.Equal("Pariser Platz 1, 10117 Berlin, Germany", place.FormattedAddress);
            // A longitude of 0 yields no addresses here, so the result is an empty list, not null.
            Assert.Empty(await Platform.GetGeolocationFromCoordinates(new GeoCoordinate { Latitude = 52.5163 }));
        }

        [Fact]
        public async Task UserInfoComesFromTheFirstEmailGoogleAccount()
        {
            var app = TestApp.Start<TestApp>();
            AndroidDevice.Accounts = new List<DroidAccount>
            {
                new DroidAccount("anna.maria.berg@example.com", "com.example"),
                new DroidAccount("anna", "com.google"),
                new DroidAccount("anna.maria.berg@gmail.com", "com.google"),
                new DroidAccount("berg@gmail.com", "com.google")
            };

            // Accounts of other types and Google accounts without an address form are skipped. The
            // display name is the part before the at sign; the first name is the text before its
            // first dot, the last name the remaining dot-separated parts joined with spaces.
            var user = await app.GetUserInfo();
            Assert.Equal(new[] { "anna.maria.berg", "anna.maria.berg@gmail.com", "anna", "maria berg" },
                new[] { user.DisplayName, user.LoginName, user.FirstName, user.LastName });
            var accounts = await app.GetAccounts();
            // Every account is listed in device order regardless of type, each with the Other
            // kind.
            Assert.Equal(AndroidDevice.Accounts.Select(x => x.Name), accounts.Select(x => x.Name));
            Assert.All(accounts, x => Assert.Equal(AccountKind.Other, x.Kind));

            AndroidDevice.Accounts = new List<DroidAccount> { new DroidAccount("berg@gmail.com", "com.google") };
            user = await app.GetUserInfo();
            // A local part without a dot becomes the last name and leaves the first name null.
            Assert.Equal(new[] { "berg", null }, new[] { user.LastName, user.FirstName });
            AndroidDevice.Accounts = new List<DroidAccount>();
            Assert.Null(await app.GetUserInfo());
        }

        [Fact]
        public async Task ContactsAreReadWithTheirDataSortedAndBlankNamesDropped()
        {
            var app = TestApp.Start<TestApp>();
            const string photo = "content://com.android.contacts/contacts/1/photo";
            string id = ContactsContract.Contacts.InterfaceConsts.Id, name = ContactsContract.Contacts.InterfaceConsts.DisplayName, cid = Data.InterfaceConsts.ContactId, type = Data.InterfaceConsts.Mimetype;
            AndroidDevice.Providers.Clear();
            // The third contact's name is only a space, so it is dropped; the rest are sorted by
            // display name.
            Table(ContactsContract.Contacts.ContentUri, Row(id, "1", name, "Zoe Adler", ContactsContract.Contacts.InterfaceConsts.PhotoThumbnailUri, photo), Row(id, "2", name, "Bert Brandt"), Row(id, "3", name, " "));
            Table(Data.ContentUri, Row(cid, "1", type, Nickname.ContentItemType, Nickname.Name, "Zo"),
                Row(cid, "1", type, StructuredName.ContentItemType, StructuredName.GivenName, "Zoe", StructuredName.FamilyName, "Adler", StructuredName.Prefix, "Dr.", StructuredName.Suffix, "PhD"),
                Row(cid, "2", type, StructuredName.ContentItemType, StructuredName.GivenName, "Bert", StructuredName.FamilyName, "Brandt"));
            Table(Phone.ContentUri, Row(cid, "1", Phone.InterfaceConsts.Data1, "+49 1", Phone.Type, "2"), Row(cid, "1", Phone.InterfaceConsts.Data1, "+49 2", Phone.Type, "3"),
                Row(cid, "2", Phone.InterfaceConsts.Data1, "+49 3", Phone.Type, "1"));
            Table(Email.ContentUri, Row(cid, "1", Email.InterfaceConsts.Data1, "zoe@adler.de", Email.Type, "2"));
            Table(StructuredPostal.ContentUri, Row(cid, "2", StructuredPostal.Street, "Hauptstr. 5", StructuredPostal.City, "Berlin", StructuredPostal.Country, "Germany",
                StructuredPostal.Postcode, "10115", StructuredPostal.Pobox, "PF 12", StructuredPostal.Type, "1"));
            AndroidDevice.Content[photo] = new byte[] { 1, 2, 3 };
            // Cleared so the check after reading sees only cursors left open by GetContacts.
            AndroidDevice.OpenCursors.Clear();

            var contacts = await app.GetContacts();
            // Each contact's name and nickname cursors are closed.
            Assert.DoesNotContain(Data.ContentUri.ToString(), AndroidDevice.OpenCursors);

            Assert.Equal(new[] { "Bert Brandt", "Zoe Adler" }, contacts.Select(x => x.DisplayName));
            var (bert, zoe) = (contacts[0], contacts[1]);
            Assert.Equal(new[] { "Zoe", "Adler", "Dr.", "PhD", "Zo" }, new[] { zoe.FirstName, zoe.LastName, zoe.NamePrefix, zoe.NameSuffix, zoe.NickName });
            // Android phone type codes: 1 is Home, 2 Mobile, 3 Work.
            Assert.Equal(new[] { "+49 1 Mobile", "+49 2 Work" }, zoe.PhoneNumbers.Select(x => $"{x.Number} {x.Kind}"));
            // Email type 2 is Work in Android's email codes.
            Assert.Equal("zoe@adler.de Work", zoe.Emails.Select(x => $"{x.Email} {x.Kind}").Single());
            // The thumbnail URI's bytes are read into a MemoryStream; a contact without a photo
            // URI gets null.
            Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)zoe.Image).ToArray());
            Assert.Equal(new[] { "Bert", "Brandt", null }, new[] { bert.FirstName, bert.LastName, bert.NickName });
            Assert.Equal("+49 3 Home", bert.PhoneNumbers.Select(x => $"{x.Number} {x.Kind}").Single());
            var address = bert.PostalAddresses.Single();
            Assert.Equal(new[] { "Hauptstr. 5", "Berlin", "Germany", "10115", "PF 12", "Home" },
                new[] { address.StreetAddress, address.City, address.Country, address.PostCode, address.POBox, address.Kind.ToString() });
            Assert.Null(bert.Image);
        }

        [Fact]
        public async Task MessageBoxesAndTheBrowserOpenThroughFormsAndEssentials()
        {
            TestApp.Start<TestApp>();
            var page = new ContentPage();
            FormsPlatform.Attach(page);
            var alerts = new List<AlertArguments>();
            // Records every alert and answers No; the finally block restores the default Yes
            // answer so later tests are not affected.
            FormsPlatform.AlertAnswer = x => { alerts.Add(x); return false; };
            try
            {
                await Platform.ShowMessageBox(page, "Saved", "The file is saved.", "OK");
                Assert.False(await Platform.ShowMessageBox(page, "Delete", "Delete the file?", "Yes", "No"));
            }
            finally
            {
                FormsPlatform.AlertAnswer = _ => true;
            }
            // A box with one button has an empty cancel text, hence the double space.
            Assert.Equal(new[] { "Saved The file is saved.  OK", "Delete Delete the file? Yes No" }, alerts.Select(x => $"{x.Title} {x.Message} {x.Accept} {x.Cancel}"));

            await Platform.StartWebBrowser(new WebBrowserRequestArgs("https://example.com/help"));
            Assert.Equal("https://example.com/help", Browser.LastOpenedUri);
        }

        [Fact]
        public async Task ShareFilesActivityOffersContentUrisAndRaisesFilesShared()
        {
            TestApp.Start<SharingApp>();
            var context = Android.App.Application.Context;
            string[] files = { Path.Combine(context.FilesDir.Path, "report.pdf"), Path.Combine(context.CacheDir.Path, "photo.jpg") };
            foreach (string file in files)
                File.WriteAllText(file, "data");
            IList<IParcelable> offered = null;
            // Captures the URIs offered to the chooser and answers Ok, as if the user had picked a
            // target.
            AndroidDevice.ChooserAnswer = target => { offered = target.GetParcelableArrayListExtra(Intent.ExtraStream); return Result.Ok; };
            var shared = new TaskCompletionSource<FilesSharedEventArgs>();
            // TrySetResult ignores any later raise of the static event instead of throwing.
            EventHandler<FilesSharedEventArgs> handler = (s, e) => shared.TrySetResult(e);
            ShareFilesActivity.FilesShared += handler;
            try
            {
                context.StartActivity(new Intent(context, typeof(ShareFilesActivity)).PutExtra(ShareFilesActivity.ExtraId, 7).PutExtra(ShareFilesActivity.ExtraFilesToShare, files));
                // The timeout keeps the test from hanging if the event is never raised.
                var done = await shared.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The files and cache folders map to the "files" and "cache" paths under the
                // provider authority.
                Assert.Equal(new[] { "content://app.files/files/report.pdf", "content://app.files/cache/photo.jpg" },
                    offered.Select(x => x.ToString()));
                // The id sent in the intent comes back as the request id of the event.
                Assert.Equal((7, true, null), (done.RequestId, done.Shared, done.Exception));
                Assert.Equal(files, done.Filenames);

                // Without the app's file provider authority the share fails with the exception.
                TestApp.Start<TestApp>();
                shared = new TaskCompletionSource<FilesSharedEventArgs>();
                context.StartActivity(new Intent(context, typeof(ShareFilesActivity)).PutExtra(ShareFilesActivity.ExtraId, 8).PutExtra(ShareFilesActivity.ExtraFilesToShare, files));
                done = await shared.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal((8, false), (done.RequestId, done.Shared));
                Assert.Contains("GetAndroidFileProviderAuthorityName", done.Exception.Message);
            }
            finally
            {
                // Unsubscribes the static handler and restores the default chooser answer so other
                // tests start from plain state.
                ShareFilesActivity.FilesShared -= handler;
                AndroidDevice.ChooserAnswer = _ => Result.Ok;
            }
        }
    }
}
