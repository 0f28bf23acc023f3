/*
 * Tests the Windows side of the app through UwpApp. Each test first sets the static state of the
 * Windows APIs it touches, such as device information, display, battery, contacts, maps or
 * network. It then starts the app, sometimes calls Initialize, and checks what the app or the
 * registered platform abstraction reports. That state is shared across tests, and the assembly
 * attribute in TestApp.cs turns off parallel test runs, so tests run one at a time. Some tests
 * restore or null that state at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Contacts;
using Windows.Devices.Power;
using Windows.Graphics.Display;
using Windows.Networking.Connectivity;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Services.Maps;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.System.Display;
using Windows.System.Power;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.XF.Extensions;
using Zendanix.Belmerel.XFUWPPlatform;
using Contact = Zendanix.Belmerel.Mobile.UserAccountData.Contact;
using WindowsContact = Windows.ApplicationModel.Contacts.Contact;
using XamlApplication = Windows.UI.Xaml.Application;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// The app on Windows: it handles unhandled exceptions when told to and has a maps key.
    /// </summary>
    public class UwpApp : TestApp
    {
        /// <summary>
        /// Decides whether an unhandled exception counts as handled when the base class does not
        /// handle it.
        /// </summary>
        public bool HandlesExceptions;
        public int ExceptionsSeen;

        /// <summary>
        /// Counts every call, including those where the result is false. The base handler is
        /// evaluated first in the ||, so it sees every exception even when HandlesExceptions is
        /// true.
        /// </summary>
        public override bool HandleUnhandledException(Exception ex)
        {
            ExceptionsSeen++;
            return base.HandleUnhandledException(ex) || HandlesExceptions;
        }

        /// <summary>
        /// The reverse geocoding test expects this value to end up in MapService.ServiceToken.
        /// </summary>
        protected override string OnGetMapsKey() => "maps-key";

        /// <summary>
        /// Exposes the protected device-info call so tests can await it directly.
        /// </summary>
        public Task<MobileDeviceInfo> GetDeviceInfo() => OnGetMobileDeviceInfo();

        /// <summary>
        /// Starts Forms on Windows and creates the app, then picks the UWP implementation.
        /// </summary>
        public static UwpApp Start(TargetIdiom idiom = TargetIdiom.Desktop)
        {
            // Unlike TestApp.Start, this start does not unregister the previous frame or empty the
            // local and temp folders. The idiom chosen here is what the device form checks depend
            // on.
            FormsPlatform.Init(Device.UWP, idiom);
            var app = new UwpApp();
            // The UWP implementation is registered only after the app exists.
            // DependencyService.Get in later test steps resolves this registration.
            DependencyService.Register<IBelmerelXFPlatformAbstraction, XFUWPImplementation>();
            return app;
        }
    }

    public class UwpTests
    {
        [Fact]
        public async Task DeviceIdentityAndOsComeFromEasClientDeviceInformationOnWin32AtMediumPerformance()
        {
            var id = Guid.NewGuid();
            // These static values are set before the app starts so that Initialize can read them.
            EasClientDeviceInformation.DeviceId = id;
            EasClientDeviceInformation.DeviceFriendlyName = "Office PC";
            EasClientDeviceInformation.DeviceSystemSku = "SKU-42";
            EasClientDeviceInformation.DeviceOperatingSystem = "WINDOWS";
            var app = UwpApp.Start();
            app.Initialize();

            Assert.Equal((id.ToString(), "Office PC", "SKU-42", "WINDOWS"), (app.DeviceID, app.DeviceName, app.DeviceSKU, app.OS));
            // With the default Desktop idiom, the test expects the Win32 platform and a medium
            // performance level.
            Assert.Equal(DevicePlatformEnum.Win32, app.CurrentDevicePlatform);
            Assert.Equal(DevicePerformanceLevelEnum.Medium, (await app.GetDeviceInfo()).DevicePerformanceLevel);
        }

        [Fact]
        public async Task OrientationScreenSizeInteractionModeAndFormComeFromTheViewAndTheIdiom()
        {
            // The view state is set before Start, and the orientation, diagonal size and
            // interaction mode are checked through the app.
            DisplayInformation.CurrentView = new DisplayInformation { CurrentOrientation = DisplayOrientations.PortraitFlipped, DiagonalSizeInInches = 10.5 };
            UIViewSettings.CurrentView = new UIViewSettings { UserInteractionMode = UserInteractionMode.Touch };
            var app = UwpApp.Start(TargetIdiom.Tablet);
            app.Initialize();

            Assert.Equal(ScreenOrientationEnum.PortraitFlipped, await app.GetCurrentScreenOrientation());
            var info = await app.GetDeviceInfo();
            Assert.Equal(10.5, info.ScreenSize);
            Assert.Equal(UserInteractionModeEnum.Touch, info.UserInteractionMode);
            Assert.Equal(DeviceFormEnum.Tablet, app.CurrentDeviceForm);

            // With no orientation set, the result should be Unknown. WaitAsync fails the test with
            // a timeout after five seconds instead of letting it hang.
            DisplayInformation.CurrentView = new DisplayInformation { CurrentOrientation = DisplayOrientations.None };
            Assert.Equal(ScreenOrientationEnum.Unknown, await app.GetCurrentScreenOrientation().WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task PowerInfoTakesTheLevelFromTheCapacitiesAndTheFlagsFromTheStatus()
        {
            var app = UwpApp.Start();
            // 39999 / 40000 is 99.9975 percent, and the test expects 99. So the level is cut down
            // to a whole number rather than rounded up to 100.
            Battery.AggregateBattery.Report = new BatteryReport { RemainingCapacityInMilliwattHours = 39999, FullChargeCapacityInMilliwattHours = 40000, Status = BatteryStatus.Charging };
            var power = await app.GetPowerInfoAsync();
            Assert.Equal(99, power.BatteryLevel);
            Assert.Equal(PowerStatusEnum.Charging | PowerStatusEnum.BatteryAvailable, power.Status);

            // No remaining capacity is set here, so the level cannot be computed and is expected
            // to be null. The Discharging status still carries the BatteryAvailable flag.
            Battery.AggregateBattery.Report = new BatteryReport { FullChargeCapacityInMilliwattHours = 40000, Status = BatteryStatus.Discharging };
            power = await app.GetPowerInfoAsync();
            Assert.Null(power.BatteryLevel);
            Assert.Equal(PowerStatusEnum.Discharging | PowerStatusEnum.BatteryAvailable, power.Status);

            // A device without a battery runs on main power.
            Battery.AggregateBattery.Report = new BatteryReport { Status = BatteryStatus.NotPresent };
            Assert.Equal(PowerStatusEnum.MainPower, (await app.GetPowerInfoAsync()).Status);
        }

        [Fact]
        public async Task LocalAndTemporaryFilesLiveInTheApplicationDataFolders()
        {
            var app = UwpApp.Start();

            Assert.Equal(ApplicationData.Current.LocalFolder.Path, app.LocalFolder.FullPath);
            // The cast to FileStream gives access to Name, which shows which folder the temp file
            // was created in.
            using (var stream = (FileStream)await app.CreateTemporaryFileStream())
                Assert.Equal(ApplicationData.Current.TemporaryFolder.Path, Path.GetDirectoryName(stream.Name));
        }

        [Fact]
        public void AnUnhandledExceptionIsMarkedHandledOnlyWhenTheAppHandlesIt()
        {
            // A fresh XAML application is installed before Start, so the handler that Initialize
            // attaches goes onto this instance.
            XamlApplication.Current = new XamlApplication();
            var app = UwpApp.Start();
            app.Initialize();
            // Initialize is called twice on purpose. ExceptionsSeen equal to 1 after one raised
            // exception shows the handler is attached only once.
            app.Initialize();

            // The base handler does not handle this exception and HandlesExceptions is still
            // false, so the exception is reported as unhandled.
            Assert.False(XamlApplication.Current.RaiseUnhandledException(new InvalidOperationException("lost")));
            Assert.Equal(1, app.ExceptionsSeen);
            app.HandlesExceptions = true;
            Assert.True(XamlApplication.Current.RaiseUnhandledException(new InvalidOperationException("caught")));
        }

        [Fact]
        public async Task OneDisplayRequestIsActiveFromTheFirstRequestToTheLastRelease()
        {
            // The counter is shared static state, so it is reset before the request and release
            // calls are counted.
            DisplayRequest.ActiveRequests = 0;
            var app = UwpApp.Start();
            var previous = SynchronizationContext.Current;
            // Initialize runs with a plain SynchronizationContext current, so anything it takes
            // from the current context has one to take. The previous context is restored right
            // after, so the test's own awaits are unaffected.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            app.Initialize();
            SynchronizationContext.SetSynchronizationContext(previous);
            // Runs a call on the app's UI scheduler. Unwrap makes the awaited task finish only
            // when the inner task from the call finishes, not when it merely starts.
            Func<Func<Task>, Task> onUi = call => Task.Factory.StartNew(call, CancellationToken.None, TaskCreationOptions.None, app.UITaskScheduler).Unwrap();

            await onUi(app.RequestScreenLockPrevent);
            Assert.Equal(1, DisplayRequest.ActiveRequests);
            // Two requests followed by one release still leave exactly one active request. The app
            // holds a single display request from the first request until the last release.
            await onUi(app.RequestScreenLockPrevent);
            await onUi(app.ReleaseScreenLockPrevent);
            Assert.Equal(1, DisplayRequest.ActiveRequests);
            await onUi(app.ReleaseScreenLockPrevent);
            Assert.Equal(0, DisplayRequest.ActiveRequests);
        }

        [Fact]
        public void ApplicationVersionHasAllFourPartsOfThePackageVersion()
        {
            // The revision is set to a nonzero value so the assertion proves that all four parts
            // are carried into ApplicationVersion.
            Package.Current.Id.Version = new PackageVersion { Major = 1, Minor = 2, Build = 3, Revision = 4 };

            Assert.Equal(new Version(1, 2, 3, 4), UwpApp.Start().ApplicationVersion);
        }

        [Fact]
        public async Task ReverseGeocodingSetsTheAppsMapsKeyAndNeedsBothCoordinates()
        {
            // The token is cleared first, so the later check proves the geocoding call set it from
            // the app's maps key.
            MapService.ServiceToken = null;
            UwpApp.Start();
            var coordinate = new GeoCoordinate { Latitude = 52.5163, Longitude = 13.3777 };

            // The extension method takes no app argument. Start is still needed so that the
            // platform implementation and the maps key are in place.
            var place = (await coordinate.GetGeolocationFromCoordinatesAsync()).First();

            Assert.Equal("maps-key", MapService.ServiceToken);
            Assert.Same(coordinate, place.Coordinate);
            Assert.Equal(("Pariser Platz 1", "10117", "Berlin", "Mitte", "Berlin", "Berlin", "Germany", "DE"),
                (place.Street, place.PostalCode, place.City, place.Locality, place.District, place.Region, place.CountryName, place.CountryCode));
            // The formatted address joins the street, the postal code with the city, and the
            // country, separated by commas.
            Assert.Equal("Pariser Platz 1, 10117 Berlin, Germany", place.FormattedAddress);
            // Only the latitude is set here, so the lookup is expected to yield an empty result
            // rather than throw.
            Assert.Empty(await new GeoCoordinate { Latitude = 52.5163 }.GetGeolocationFromCoordinatesAsync());
        }

        [Fact]
        public async Task UserInfoIsTheFirstLocalUserWithPicture()
        {
            var user = new User { Picture = new StoredData(new byte[] { 1, 2, 3 }) };
            user.Properties[KnownUserProperties.DisplayName] = "Ada Lovelace";
            user.Properties[KnownUserProperties.FirstName] = "Ada";
            user.Properties[KnownUserProperties.LastName] = "Lovelace";
            user.Properties[KnownUserProperties.DomainName] = "ada";
            User.LocalUsers.Clear();
            User.LocalUsers.Add(user);
            // A second user is added without a picture or properties. The returned info should
            // still come only from the first user in the list.
            User.LocalUsers.Add(new User());

            var info = await UwpApp.Start().GetUserInfo();

            // The DomainName property is expected to appear as LoginName.
            Assert.Equal(("Ada Lovelace", "Ada", "Lovelace", "ada"), (info.DisplayName, info.FirstName, info.LastName, info.LoginName));
            // The picture is read back as a MemoryStream holding the same bytes as the stored
            // data.
            Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)info.UserPicture).ToArray());
        }

        [Fact]
        public async Task ContactsCarryNamesBirthdayWithYearKindsAndPicture()
        {
            var ada = new WindowsContact { DisplayName = "Countess Ada", FirstName = "Ada", LastName = "Lovelace", Nickname = "Enchantress", HonorificNamePrefix = "Countess", HonorificNameSuffix = "FRS", SourceDisplayPicture = new StoredData(new byte[] { 7 }) };
            ada.ImportantDates.Add(new ContactDate { Kind = ContactDateKind.Birthday, Year = 1815, Month = 12, Day = 10 });
            ada.Phones.Add(new ContactPhone { Number = "+44 1", Kind = ContactPhoneKind.Mobile });
            ada.Phones.Add(new ContactPhone { Number = "+44 2", Kind = ContactPhoneKind.Work });
            ada.Emails.Add(new ContactEmail { Address = "ada@example.org", Kind = ContactEmailKind.Personal });
            ada.Addresses.Add(new ContactAddress { StreetAddress = "St James's Square 12", Locality = "London", Country = "UK", PostalCode = "SW1Y", Description = "home", Kind = ContactAddressKind.Home });
            var bob = new WindowsContact { DisplayName = "Bob" };
            // Bob's birthday has no year, and the test expects his Birthday to be null.
            bob.ImportantDates.Add(new ContactDate { Kind = ContactDateKind.Birthday, Month = 5, Day = 1 });
            ContactManager.Store = new ContactStore();
            ContactManager.Store.Contacts.Add(ada);
            ContactManager.Store.Contacts.Add(bob);
            var app = UwpApp.Start();

            var contacts = await app.GetContacts();

            Contact c = contacts[0];
            Assert.Equal(("Countess Ada", "Ada", "Lovelace", "Enchantress", "Countess", "FRS"), (c.DisplayName, c.FirstName, c.LastName, c.NickName, c.NamePrefix, c.NameSuffix));
            Assert.Equal(new DateTime(1815, 12, 10), c.Birthday.Value.DateTime);
            // Mobile phones keep their kind and Work phones become Office. Below, a Personal email
            // becomes Private, a Home address becomes Private, and POBox stays null.
            Assert.Equal(new[] { ("+44 1", PhoneNumberKind.Mobile), ("+44 2", PhoneNumberKind.Office) }, c.PhoneNumbers.Select(p => (p.Number, p.Kind)));
            Assert.Equal(("ada@example.org", EmailAddressKind.Private), (c.Emails[0].Email, c.Emails[0].Kind));
            var a = c.PostalAddresses.Single();
            Assert.Equal(("St James's Square 12", "London", "UK", "SW1Y", null, "home", PostalAddressKind.Private), (a.StreetAddress, a.City, a.Country, a.PostCode, a.POBox, a.Description, a.Kind));
            Assert.Equal(new byte[] { 7 }, ((MemoryStream)c.Image).ToArray());
            Assert.Equal(("Bob", null, null), (contacts[1].DisplayName, contacts[1].Birthday, contacts[1].Image));

            // With no contact store available, GetContacts is expected to return null instead of
            // an empty list.
            ContactManager.Store = null;
            Assert.Null(await app.GetContacts());
        }

        [Fact]
        public async Task MessageBoxesShowTheirButtonsAndOnlyTheAcceptCommandGivesTrue()
        {
            UwpApp.Start();
            var platform = DependencyService.Get<IBelmerelXFPlatformAbstraction>();
            MessageDialog shown = null;
            // The answer callback records the dialog it is shown and picks its first command,
            // which is the accept command.
            MessageDialog.Answer = dialog => (shown = dialog).Commands[0];

            // Given a single button label, the dialog is expected to show exactly one command.
            await platform.ShowMessageBox(null, "Saved", "The file was saved.", "Ok");
            Assert.Equal(("Saved", "The file was saved.", "Ok"), (shown.Title, shown.Content, shown.Commands.Single().Label));

            // Choosing the first of two commands gives true. Choosing the second, as set up below,
            // gives false.
            Assert.True(await platform.ShowMessageBox(null, "Delete", "Delete the file?", "Delete", "Keep"));
            Assert.Equal(new[] { "Delete", "Keep" }, shown.Commands.Select(command => command.Label));
            MessageDialog.Answer = dialog => dialog.Commands[1];
            Assert.False(await platform.ShowMessageBox(null, "Delete", "Delete the file?", "Delete", "Keep"));
        }

        [Fact]
        public void SsidIsThatOfAWlanConnectionProfileOnly()
        {
            var app = UwpApp.Start();
            // The SSID is read from the WLAN details of the internet connection profile.
            NetworkInformation.InternetConnectionProfile = new ConnectionProfile { IsWlanConnectionProfile = true, WlanConnectionProfileDetails = new WlanConnectionProfileDetails { ConnectedSsid = "HomeNet" } };
            Assert.Equal("HomeNet", app.SSID);

            // A non-WLAN profile gives a null SSID, and so does a missing profile.
            NetworkInformation.InternetConnectionProfile = new ConnectionProfile();
            Assert.Null(app.SSID);
            NetworkInformation.InternetConnectionProfile = null;
            Assert.Null(app.SSID);
        }

        [Fact]
        public async Task StartWebBrowserOpensTheUrlAndGetAccountsIsNotImplemented()
        {
            var app = UwpApp.Start();
            var platform = DependencyService.Get<IBelmerelXFPlatformAbstraction>();

            // The URL is expected to reach the Xamarin.Essentials browser unchanged.
            await platform.StartWebBrowser(new WebBrowserRequestArgs("https://example.org/uwp"));

            Assert.Equal("https://example.org/uwp", Browser.LastOpenedUri);
            // GetAccounts on this platform is expected to throw NotImplementedException.
            await Assert.ThrowsAsync<NotImplementedException>(() => app.GetAccounts());
        }
    }
}
