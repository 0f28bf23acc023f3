/*
 * Drives the iOS implementation of the platform abstraction through the app base class, with
 * UIKit, Foundation, Security and Contacts state set by hand before each call. Most tests start an
 * app on the iPhone idiom and register XFiOSImplementation with the dependency service. They then
 * check how the platform values map to the shared enums and types: device id, device description,
 * orientation, power, folders, unhandled exceptions, version, geocoding, contacts and message
 * boxes. Where no app state is needed, a test creates XFiOSImplementation directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Contacts;
using Foundation;
using Security;
using UIKit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Shared.Storage;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.XF.Extensions;
using Zendanix.Belmerel.XFiOSPlatform;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// An app that keeps the exception that reached it unhandled.
    /// </summary>
    public class IosApp : TestApp
    {
        /// <summary>
        /// Set by HandleUnhandledException, so a test can check which exception instance arrived.
        /// </summary>
        public Exception Unhandled;

        public override bool HandleUnhandledException(Exception ex)
        {
            Unhandled = ex;
            return true;
        }
    }

    public class IosTests
    {
        /// <summary>
        /// Starts the app on an iPhone with the iOS implementation as its platform.
        /// </summary>
        private static IosApp StartOnIos()
        {
            // Init runs before the app is constructed and the registration after it, so the app's
            // platform calls resolve IBelmerelXFPlatformAbstraction to the iOS implementation.
            FormsPlatform.Init(Device.iOS, TargetIdiom.Phone);
            var app = new IosApp();
            DependencyService.Register<IBelmerelXFPlatformAbstraction, XFiOSImplementation>();
            return app;
        }

        [Fact]
        public void DeviceIdIsTheVendorIdWithoutDashesKeptInTheKeychain()
        {
            // The keychain is cleared so the first start finds no stored id, and the bundle
            // identifier is set before either start.
            SecKeyChain.Records.Clear();
            NSBundle.MainBundle.InfoDictionary["CFBundleIdentifier"] = new NSString("com.zendanix.test");
            UIDevice.CurrentDevice.IdentifierForVendor = new NSUuid("6F9619FF-8B86-D011-B42D-00C04FC964FF");
            // The expected id is the vendor UUID with its four dashes removed.
            Assert.Equal("6F9619FF8B86D011B42D00C04FC964FF", StartOnIos().DeviceID);

            // A new vendor id does not change the result: the second start gets the id that the
            // first start kept in the keychain.
            UIDevice.CurrentDevice.IdentifierForVendor = new NSUuid("0A1B2C3D-0000-0000-0000-000000000001");
            Assert.Equal("6F9619FF8B86D011B42D00C04FC964FF", StartOnIos().DeviceID);
        }

        [Fact]
        public async Task TheDeviceIsDescribedFromUIKit()
        {
            UIDevice.CurrentDevice.Name = "Anna's iPad";
            UIDevice.CurrentDevice.Model = "iPad";
            UIDevice.CurrentDevice.UserInterfaceIdiom = UIUserInterfaceIdiom.Pad;
            var app = StartOnIos();
            // Initialize fills DeviceName, DeviceSKU, OS and the current form and platform from
            // UIDevice; the Pad idiom maps to Tablet.
            app.Initialize();

            Assert.Equal(("Anna's iPad", "iPad", "iOS"), (app.DeviceName, app.DeviceSKU, app.OS));
            Assert.Equal((DeviceFormEnum.Tablet, DevicePlatformEnum.iOS), (app.CurrentDeviceForm, app.CurrentDevicePlatform));
            var ios = new XFiOSImplementation();
            Assert.Equal(UserInteractionModeEnum.Touch, await ios.GetCurrentUserInteractionMode());
            Assert.Equal(DevicePerformanceLevelEnum.High, await ios.GetDevicePerformanceLevel());
            // The screen size is null on iOS, while touch and high performance are the fixed
            // answers here.
            Assert.Null(await ios.GetCurrentScreenSize());
            UIDevice.CurrentDevice.UserInterfaceIdiom = UIUserInterfaceIdiom.Phone;
            Assert.Equal(DeviceFormEnum.Phone, await ios.GetCurrentDeviceForm());
            // An idiom value outside the enum maps to Unknown instead of throwing.
            UIDevice.CurrentDevice.UserInterfaceIdiom = (UIUserInterfaceIdiom)(-1);
            Assert.Equal(DeviceFormEnum.Unknown, await ios.GetCurrentDeviceForm());
        }

        [Fact]
        public async Task OrientationComesFromTheStatusBarWithLandscapeSidesSwapped()
        {
            var app = StartOnIos();
            var seen = new List<ScreenOrientationEnum>();
            foreach (var orientation in new[] { UIInterfaceOrientation.Portrait, UIInterfaceOrientation.PortraitUpsideDown, UIInterfaceOrientation.LandscapeLeft, UIInterfaceOrientation.LandscapeRight, UIInterfaceOrientation.Unknown })
            {
                UIApplication.SharedApplication.StatusBarOrientation = orientation;
                // WaitAsync limits each call to five seconds, so a call that never completes fails
                // the test instead of hanging it.
                seen.Add(await app.GetCurrentScreenOrientation().WaitAsync(TimeSpan.FromSeconds(5)));
            }

            // The status bar's LandscapeLeft and LandscapeRight come out swapped; Unknown stays
            // Unknown.
            Assert.Equal(new[] { ScreenOrientationEnum.PortraitUp, ScreenOrientationEnum.PortraitDown, ScreenOrientationEnum.LandscapeRight, ScreenOrientationEnum.LandscapeLeft, ScreenOrientationEnum.Unknown }, seen);
        }

        [Fact]
        public async Task PowerInfoTurnsMonitoringOnAndGivesPercentAndFlags()
        {
            var app = StartOnIos();
            // Monitoring starts off, so the call has to enable it before the level and state are
            // read.
            UIDevice.CurrentDevice.BatteryMonitoringEnabled = false;
            UIDevice.CurrentDevice.BatteryLevel = 0.567f;
            UIDevice.CurrentDevice.BatteryState = UIDeviceBatteryState.Charging;

            var info = await app.GetPowerInfoAsync();
            // A level of 0.567 gives 56: it is multiplied by 100 and truncated, not rounded.
            Assert.Equal(56, info.BatteryLevel);
            // Charging gives main power plus charging, Full gives main power alone, Unplugged
            // gives battery plus discharging, and Unknown gives a null status.
            Assert.Equal(PowerStatusEnum.MainPower | PowerStatusEnum.Charging, info.Status);
            UIDevice.CurrentDevice.BatteryState = UIDeviceBatteryState.Full;
            Assert.Equal(PowerStatusEnum.MainPower, (await app.GetPowerInfoAsync()).Status);
            UIDevice.CurrentDevice.BatteryState = UIDeviceBatteryState.Unplugged;
            Assert.Equal(PowerStatusEnum.BatteryPower | PowerStatusEnum.Discharging, (await app.GetPowerInfoAsync()).Status);
            UIDevice.CurrentDevice.BatteryState = UIDeviceBatteryState.Unknown;
            Assert.Null((await app.GetPowerInfoAsync()).Status);
        }

        [Fact]
        public async Task LocalAndTempFoldersAreLibraryAndTmpBesideThePersonalFolder()
        {
            // A fresh folder under the temp path serves as HOME, so the files land where the test
            // can find and delete them.
            string root = Path.Combine(Path.GetTempPath(), "ios-" + Guid.NewGuid().ToString("N"));
            string home = Environment.GetEnvironmentVariable("HOME");
            // On Linux the Personal folder is $HOME/Documents once it exists, as the sandbox's Documents on iOS.
            Directory.CreateDirectory(Path.Combine(root, "Documents"));
            // HOME is changed only after Documents exists, and the finally block restores it so
            // later tests see the original value.
            Environment.SetEnvironmentVariable("HOME", root);
            try
            {
                var app = StartOnIos();
                await app.LocalFolder.CreateFileAsync("local.txt", CollisionOptions.ReplaceExisting);
                await app.TempFolder.CreateFileAsync("temp.txt", CollisionOptions.ReplaceExisting);

                // LocalFolder is Library and TempFolder is tmp, both beside Documents under HOME.
                Assert.True(File.Exists(Path.Combine(root, "Library", "local.txt")));
                Assert.True(File.Exists(Path.Combine(root, "tmp", "temp.txt")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void UnhandledExceptionsReachTheApp()
        {
            var app = StartOnIos();
            // Initialize runs before the event is raised, and the same exception instance reaches
            // HandleUnhandledException.
            app.Initialize();
            var ex = new InvalidOperationException("lost");

            ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(ex);

            Assert.Same(ex, app.Unhandled);
        }

        [Fact]
        public async Task IdleTimerIsOffFromTheFirstRequestToTheLastRelease()
        {
            var ios = new XFiOSImplementation();
            var application = UIApplication.SharedApplication;
            application.IdleTimerDisabled = false;

            // Requests are counted, so two requests need two releases before the idle timer is
            // enabled again.
            await ios.RequestScreenLockPrevent();
            await ios.RequestScreenLockPrevent();
            await ios.ReleaseScreenLockPrevent();
            Assert.True(application.IdleTimerDisabled);
            await ios.ReleaseScreenLockPrevent();
            Assert.False(application.IdleTimerDisabled);
            // An extra release is ignored, so the next request turns the timer off again.
            await ios.ReleaseScreenLockPrevent();
            await ios.RequestScreenLockPrevent();
            Assert.True(application.IdleTimerDisabled);
        }

        [Fact]
        public void ApplicationVersionIsTheBundlesShortVersionString()
        {
            var app = StartOnIos();
            NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] = new NSString("2.3.1");
            // The short version string is read on each access, since it changes after the app
            // starts. A string that does not parse gives 0.0.0.0.
            Assert.Equal(new Version(2, 3, 1), app.ApplicationVersion);
            NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] = new NSString("2.x");
            Assert.Equal(new Version(0, 0, 0, 0), app.ApplicationVersion);
        }

        [Fact]
        public async Task ReverseGeocodingGivesTheNearestPlace()
        {
            StartOnIos();
            var coordinate = new GeoCoordinate { Latitude = 52.5164, Longitude = 13.3778 };

            // The result holds exactly one place, and that place keeps a reference to the
            // coordinate that was passed in.
            var place = Assert.Single(await coordinate.GetGeolocationFromCoordinatesAsync());
            Assert.Same(coordinate, place.Coordinate);
            Assert.Equal(("Germany", "DE", "Berlin", "Berlin", "Berlin"), (place.CountryName, place.CountryCode, place.Region, place.District, place.City));
            Assert.Equal(("Pariser Platz 1", "10117", "Berlin"), (place.Street, place.PostalCode, place.Locality));
            // The formatted address joins the street, then the postal code with the locality, then
            // the country, separated by commas.
            Assert.Equal("Pariser Platz 1, 10117 Berlin, Germany", place.FormattedAddress);
            // A coordinate with only its latitude set yields no places.
            Assert.Empty(await new GeoCoordinate { Latitude = 52.5164 }.GetGeolocationFromCoordinatesAsync());
        }

        [Fact]
        public async Task ContactsComeFromTheContactStore()
        {
            // The contact with only a given name is added first but is read second, so the result
            // order is not the store's insertion order here.
            CNContactStore.Contacts.Clear();
            CNContactStore.Contacts.Add(new CNContact { GivenName = "Ben" });
            CNContactStore.Contacts.Add(new CNContact
            {
                GivenName = "Anna",
                FamilyName = "Berg",
                Nickname = "Annie",
                NamePrefix = "Dr.",
                NameSuffix = "Jr.",
                Birthday = new NSDateComponents { Date = new NSDate { SecondsSinceReferenceDate = 86400 } },
                PhoneNumbers = new[] { new CNLabeledValue<CNPhoneNumber> { Value = new CNPhoneNumber { StringValue = "+49 30 1234" } }, new CNLabeledValue<CNPhoneNumber>() },
                EmailAddresses = new[] { new CNLabeledValue<NSString> { Value = new NSString("anna@example.com") } },
                PostalAddresses = new[] { new CNLabeledValue<CNPostalAddress> { Value = new CNPostalAddress { Street = "Pariser Platz 1", City = "Berlin", PostalCode = "10117", Country = "Germany" } } },
                ImageDataAvailable = true,
                ThumbnailImageData = NSData.FromString("thumbnail")
            });

            var contacts = await StartOnIos().GetContacts();

            var anna = contacts[0];
            Assert.Equal(("Anna Berg", "Anna", "Berg", "Annie", "Dr.", "Jr."), (anna.DisplayName, anna.FirstName, anna.LastName, anna.NickName, anna.NamePrefix, anna.NameSuffix));
            // 86400 seconds after the NSDate reference point is exactly one day later, read as UTC
            // midnight.
            Assert.Equal(new DateTimeOffset(2001, 1, 2, 0, 0, 0, TimeSpan.Zero), anna.Birthday);
            Assert.Equal("+49 30 1234", Assert.Single(anna.PhoneNumbers).Number);
            Assert.Equal("anna@example.com", Assert.Single(anna.Emails).Email);
            var address = Assert.Single(anna.PostalAddresses);
            Assert.Equal(("Pariser Platz 1", "Berlin", "10117", "Germany"), (address.StreetAddress, address.City, address.PostCode, address.Country));
            Assert.Equal("thumbnail", new StreamReader(anna.Image).ReadToEnd());
            var ben = contacts[1];
            // A contact with only a given name has that name as DisplayName, and a null birthday
            // and image.
            Assert.Equal(("Ben", null, null), (ben.DisplayName, ben.Birthday, ben.Image));
            Assert.Empty(ben.PhoneNumbers);
            // ToDateTime gives a UTC DateTime, and a negative count goes back from the reference
            // point.
            Assert.Equal(DateTimeKind.Utc, new NSDate { SecondsSinceReferenceDate = -86400 }.ToDateTime().Kind);
            Assert.Equal(new DateTime(2000, 12, 31), new NSDate { SecondsSinceReferenceDate = -86400 }.ToDateTime());
        }

        [Fact]
        public async Task MessageBoxesShowOneOrTwoButtonsAndSsidIsNull()
        {
            var app = StartOnIos();
            var page = new ContentPage();
            // The page is attached so its alerts reach FormsPlatform.AlertAnswer, which records
            // the arguments and answers false.
            FormsPlatform.Attach(page);
            AlertArguments shown = null;
            FormsPlatform.AlertAnswer = a => { shown = a; return false; };
            try
            {
                var ios = new XFiOSImplementation();
                await ios.ShowMessageBox(page, "Saved", "All saved.", "Ok");
                // With one button its text goes to Cancel and Accept stays null.
                Assert.Equal(("Saved", "All saved.", null, "Ok"), (shown.Title, shown.Message, shown.Accept, shown.Cancel));
                // With two buttons the alert's answer is the result, false here.
                Assert.False(await ios.ShowMessageBox(page, "Delete", "Sure?", "Yes", "No"));
                Assert.Equal(("Yes", "No"), (shown.Accept, shown.Cancel));
            }
            finally
            {
                // The finally block resets the answer to true for later tests.
                FormsPlatform.AlertAnswer = _ => true;
            }
            Assert.Null(app.SSID);
        }

        [Fact]
        public async Task WebBrowserOpensTheUrlAndUserInfoAndAccountsAreNotImplemented()
        {
            var ios = new XFiOSImplementation();
            // The browser request opens its URL through the Browser API.
            await ios.StartWebBrowser(new WebBrowserRequestArgs("https://example.com/ios"));
            Assert.Equal("https://example.com/ios", Browser.LastOpenedUri);

            // GetUserInfo and GetAccounts both throw NotImplementedException with the same
            // message.
            Assert.Equal("Not implemented at iOS.", (await Assert.ThrowsAsync<NotImplementedException>(ios.GetUserInfo)).Message);
            Assert.Equal("Not implemented at iOS.", (await Assert.ThrowsAsync<NotImplementedException>(ios.GetAccounts)).Message);
        }
    }
}
