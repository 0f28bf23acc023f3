/*
 * Tests the application base through TestApp: each test starts an app with Start, or with
 * Start(clean: false) to keep what an earlier run saved, and drives it through Activated and
 * Deactivated. The tests check recovery of the data context, settings, the communication bag and
 * page state, then translations, the error log and failure flag, temporary files, view lookup,
 * screen lock prevention, device services and orientation events. Files are planted straight into
 * LocalFolder and TempFolder to set up recovery cases. Output that appears only some time after
 * the call that caused it is polled through WaitForText.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Android.Stub;
using Xamarin.Forms;
using Xunit;
using Zendanix.Belmerel.Shared;
using Xamarin.Forms.Platform.Stub;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.XF.Extensions;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// Its form flags combine Phone and Tablet, so finding it by "Multi" needs a lookup that
    /// matches one flag of a combined value rather than an exact form.
    /// </summary>
    [ViewRegistration("Multi", DeviceFormEnum.Phone | DeviceFormEnum.Tablet, DevicePlatformEnum.AndroidPhone)]
    public class MultiFormPage : ContentPage
    {
    }

    /// <summary>
    /// Registered for the tablet form only, but its platform flags include AndroidPhone; the lookup
    /// test still expects it to be found, by falling back to a platform match when no form matches.
    /// </summary>
    [ViewRegistration("TabletOnly", DeviceFormEnum.Tablet, DevicePlatformEnum.AndroidPhone | DevicePlatformEnum.iOS)]
    public class TabletPage : ContentPage
    {
    }

    /// <summary>An app whose own table answers what the resources don't.</summary>
    public class FallbackApp : TestApp
    {
        /// <summary>
        /// Asks the base (the resources) first and only otherwise answers with the name in
        /// parentheses, always returning true, so the caller's default is never used: "Greeting"
        /// still gives "Hello", "Unknown" gives "(Unknown)" instead of "default".
        /// </summary>
        protected override bool OnGetStringTranslation(string stringName, out string translatedText)
        {
            if (base.OnGetStringTranslation(stringName, out translatedText))
                return true;
            translatedText = "(" + stringName + ")";
            return true;
        }
    }

    public class AppTests
    {
        /// <summary>
        /// Reopens the stream on each try so later writes become visible, treats a null stream as
        /// empty text, and returns the whole text once it contains expected; after 100 tries 20 ms
        /// apart (about 2 s plus reading time) it throws TimeoutException with the expected text as
        /// message.
        /// </summary>
        internal static async Task<string> WaitForText(Func<Task<Stream>> open, string expected)
        {
            for (int i = 0; i < 100; i++)
            {
                using (var stream = await open())
                {
                    string text = stream == null ? "" : new StreamReader(stream).ReadToEnd();
                    if (text.Contains(expected))
                        return text;
                }
                await Task.Delay(20);
            }
            throw new TimeoutException(expected);
        }

        /// <summary>
        /// Serializes the data with DataContractSerializer into LocalFolder under the given name,
        /// replacing any file there, so a test can plant a data file or its .bak copy before
        /// activation.
        /// </summary>
        private static void WriteData(TestApp app, string name, TestData data)
        {
            using (var stream = File.Create(Path.Combine(app.LocalFolder.FullPath, name)))
                new DataContractSerializer(typeof(TestData)).WriteObject(stream, data);
        }

        [Fact]
        public async Task AColdStartLoadsDataAndSettingsAndAStartAfterTerminationGetsTheSavedStateBack()
        {
            // Cold start with a data.xml that is not XML, a valid data.xml.bak beside it and one
            // temporary file: the backup's items must be loaded, no settings exist yet, and the
            // temporary folder must end up empty.
            var app = TestApp.Start();
            await app.CreateTemporaryFile();
            File.WriteAllText(Path.Combine(app.LocalFolder.FullPath, "data.xml"), "not xml");
            WriteData(app, "data.xml.bak", new TestData { Items = { "from backup" } });

            app.Activated(ApplicationExecutionState.NotRunning);

            Assert.Equal(new[] { "from backup" }, ((TestData)app.DataContext).Items);
            Assert.Empty(app.LocalSettings);
            // The temporary folder is emptied some time after Activated returns, so it is polled
            // for up to about 2 s before the assertion.
            for (int i = 0; i < 100 && Directory.GetFiles(app.TempFolder.FullPath).Any(); i++)
                await Task.Delay(20);
            Assert.Empty(Directory.GetFiles(app.TempFolder.FullPath));

            var frame = await NavigationTests.StartWithFirstPage("title=Before");
            // The navigation helper leaves its own app in Current, so the variable is re-read from
            // there before that app is activated.
            app = (TestApp)XamarinFormsApplicationBase.Current;
            app.Activated(ApplicationExecutionState.NotRunning);
            await frame.NavigateAsync(typeof(SecondPage), "a=1");
            app.CommunicationBag = new TestBag { Note = "kept" };
            ((TestData)app.DataContext).Items.Add("saved");
            // Deactivated is the call that saves the bag, the data context and the navigation
            // state; the frame is then disposed, so the restart below can only see what was saved.
            app.Deactivated();
            frame.Dispose();

            var restarted = TestApp.Start(clean: false);
            var newFrame = new NavigationFrame("Root", new FirstPage());
            // The new root frame is set before Activated with Terminated, the call expected to
            // restore the bag, LastViewID, the data and FirstPage's state, which is keyed by its
            // full type name, into that frame.
            restarted.RootFrame = newFrame;
            restarted.Activated(ApplicationExecutionState.Terminated);

            Assert.Equal("kept", Assert.IsType<TestBag>(restarted.CommunicationBag).Note);
            Assert.Equal("First", restarted.LastViewID);
            Assert.Equal(new[] { "saved" }, ((TestData)restarted.DataContext).Items);
            var firstState = AppStateManager.Current.GetFrameState(newFrame).PageStates[typeof(FirstPage).FullName];
            Assert.Equal("Saved", firstState[typeof(FirstPage).FullName]);

            // A data file cut off while writing is loaded from the copy saved beside it.
            File.WriteAllText(Path.Combine(restarted.LocalFolder.FullPath, "data.xml"), "<TestData");
            var afterCrash = TestApp.Start(clean: false);
            afterCrash.Activated(ApplicationExecutionState.NotRunning);
            // "saved" rather than "from backup" shows the copy beside data.xml was rewritten by
            // the last save, not left over from the first start.
            Assert.Equal(new[] { "saved" }, ((TestData)afterCrash.DataContext).Items);
        }

        [Fact]
        public void AContextThatFailsItsConsistencyCheckIsCleared()
        {
            var app = TestApp.Start();
            WriteData(app, "data.xml", new TestData { Items = { "broken" }, Consistent = false });

            app.Activated(ApplicationExecutionState.NotRunning);

            // Consistent = false makes the loaded context fail its check, so the app must start
            // with no items instead of "broken".
            Assert.Empty(((TestData)app.DataContext).Items);
        }

        [Fact]
        public void LocalSettingsSurviveAStopAndAForcedSave()
        {
            var app = TestApp.Start();
            app.Activated(ApplicationExecutionState.NotRunning);
            app.LocalSettings["volume"] = 7;
            app.Deactivated();

            app = TestApp.Start(clean: false);
            app.Activated(ApplicationExecutionState.NotRunning);
            // The value written before Deactivated comes back after a restart; the second round
            // shows ForceSaveSettings saves 8 without any Deactivated.
            Assert.Equal(7, app.LocalSettings["volume"]);
            app.LocalSettings["volume"] = 8;
            app.ForceSaveSettings();

            app = TestApp.Start(clean: false);
            app.Activated(ApplicationExecutionState.NotRunning);
            Assert.Equal(8, app.LocalSettings["volume"]);
        }

        [Fact]
        public async Task TranslationsComeFromTheResourcesAndUnknownNamesAreLoggedInDebugMode()
        {
            var app = TestApp.Start();
            // With Debug on, names that have no translation are also written to
            // missingtranslations.log.
            app.Debug = true;

            Assert.Equal("Hello", app.GetStringTranslation("Greeting", "default"));
            Assert.Equal("default", app.GetStringTranslation("Unknown", "default"));
            Assert.Equal("Hello", new TranslateExtension { ID = "Greeting" }.ProvideValue(null));
            Assert.Equal("fallback", new TranslateExtension { ID = "Unknown", DefaultResult = "fallback" }.ProvideValue(null));
            var log = await app.LocalFolder.GetFileAsync("missingtranslations.log");
            // The log entry appears later than the lookup, so it is polled for.
            await WaitForText(() => log.OpenForReadingAsync(), "String name: Unknown");

            var fallback = TestApp.Start<FallbackApp>();
            Assert.Equal("Hello", fallback.GetStringTranslation("Greeting", "default"));
            Assert.Equal("(Unknown)", fallback.GetStringTranslation("Unknown", "default"));
        }

        [Fact]
        public async Task TheErrorLogAndTheFailureFlagRecordWhatWentWrong()
        {
            var app = TestApp.Start();

            app.LogMessage("first message");
            app.LogException(new InvalidOperationException("boom"));
            // Both log calls write in the background; each text is polled separately, and both
            // must end up in the same log.
            await WaitForText(app.GetErrorLog, "boom");
            await WaitForText(app.GetErrorLog, "first message");
            await app.ClearErrorLog();
            // A cleared log reads as null, not as an empty stream.
            Assert.Null(await app.GetErrorLog());

            await app.SetAppFailedFlag();
            Assert.True(await app.DidAppFailed());
            await app.ClearAppFailedFlag();
            Assert.False(await app.DidAppFailed());

            // False means the exception counts as not handled; it must still set the failure flag
            // and reach the error log.
            Assert.False(app.HandleUnhandledException(new ArgumentException("unhandled")));
            Assert.True(await app.DidAppFailed());
            await WaitForText(app.GetErrorLog, "unhandled");
        }

        [Fact]
        public async Task TemporaryFilesGetUniqueNames()
        {
            var app = TestApp.Start();

            await app.CreateTemporaryFile();
            await app.CreateTemporaryFile();
            await app.CreateTemporaryFile("report.txt");
            await app.CreateTemporaryFile("report.txt");
            using (var stream = await app.CreateTemporaryFileStream())
                stream.WriteByte(1);

            // Five files from five calls show that neither the nameless files nor the repeated
            // "report.txt" overwrote one another; the name asked for is still used by one of them.
            Assert.Equal(5, (await app.TempFolder.GetFilesAsync()).Count);
            Assert.True(File.Exists(Path.Combine(app.TempFolder.FullPath, "report.txt")));
        }

        [Fact]
        public async Task FindViewTypeByIDFallsBackFromTheExactFormToASharedFlagToThePlatform()
        {
            var app = TestApp.Start();
            app.Initialize();
            var assembly = typeof(AppTests).Assembly;

            Assert.Equal(typeof(FirstPage), await app.FindViewTypeByID("First", assembly));
            Assert.Equal(typeof(MultiFormPage), await app.FindViewTypeByID("Multi", assembly));
            Assert.Equal(typeof(TabletPage), await app.FindViewTypeByID("TabletOnly", assembly));
            // An ID with no registration gives null rather than an exception.
            Assert.Null(await app.FindViewTypeByID("Nowhere", assembly));
        }

        [Fact]
        public async Task ScreenLockPreventionReachesThePlatformOnceEachWayAndOnlyOnTheUIScheduler()
        {
            var app = TestApp.Start();
            // Initialize runs with a plain SynchronizationContext current, as a UI thread has;
            // removing it afterwards puts the test's own code outside UITaskScheduler, which the
            // first assertion relies on.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            app.Initialize();
            SynchronizationContext.SetSynchronizationContext(null);
            // Unwrap makes the returned task finish when the async action does, not when it merely
            // starts on the UI scheduler.
            Func<Func<Task>, Task> onUI = action => Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, app.UITaskScheduler).Unwrap();

            // Called outside the UI scheduler, the request must throw.
            await Assert.ThrowsAsync<InvalidOperationException>(() => app.RequestScreenLockPrevent());
            await onUI(app.RequestScreenLockPrevent);
            await onUI(app.RequestScreenLockPrevent);
            await onUI(app.ReleaseScreenLockPrevent);
            // Two requests and one release still hold one wake lock; only the release matching the
            // second request frees it.
            Assert.Single(AndroidDevice.HeldWakeLocks);
            await onUI(app.ReleaseScreenLockPrevent);
            Assert.Empty(AndroidDevice.HeldWakeLocks);
        }
    
        [Fact]
        public async Task TheDeviceIDIsReadOnceAndTheOtherDeviceServicesAskThePlatform()
        {
            var app = TestApp.Start();
            Android.OS.Build.Serial = "FIRST";
            Assert.Equal("FIRST", app.DeviceID);
            Android.OS.Build.Serial = "SECOND";
            // The serial is read on first use and kept, so changing it afterwards does not change
            // DeviceID.
            Assert.Equal("FIRST", app.DeviceID);
            Assert.Null(app.SSID);

            var places = await new GeoCoordinate { Latitude = 48.1374, Longitude = 11.5755 }.GetGeolocationFromCoordinatesAsync();
            // The coordinates must give exactly one place, whose city is "München".
            Assert.Equal("München", places.Single().City);
        }

        [Fact]
        public async Task APageSizeChangeFiresTheOrientationEventOncePerOrientation()
        {
            var app = TestApp.Start();
            app.Initialize();
            int fired = 0;
            // Interlocked because the event may be raised on another thread than the test's.
            Action<ScreenOrientationChangedArgs> handler = _ => Interlocked.Increment(ref fired);
            EventBroadcaster.Current.Subscribe(handler);
            try
            {
                var page = new FirstPage();
                FormsPlatform.Attach(page);
                AndroidDevice.Rotation = Android.Views.SurfaceOrientation.Rotation0;
                // 400 x 800 at Rotation0 is the first orientation and fires once; 400 x 700 is
                // still portrait and must not fire; 800 x 400 at Rotation90 fires the second time,
                // giving 2.
                page.Layout(new Rectangle(0, 0, 400, 800));
                page.Layout(new Rectangle(0, 0, 400, 700));
                AndroidDevice.Rotation = Android.Views.SurfaceOrientation.Rotation90;
                page.Layout(new Rectangle(0, 0, 800, 400));

                for (int i = 0; i < 100 && fired < 2; i++)
                    await Task.Delay(20);
                // The extra 100 ms lets a late, unwanted third event arrive before the count is
                // checked.
                await Task.Delay(100);
                Assert.Equal(2, fired);
            }
            finally
            {
                // EventBroadcaster.Current is shared, so the handler is removed even when an
                // assertion fails.
                EventBroadcaster.Current.Unsubscribe(handler);
            }
        }
    }
}
