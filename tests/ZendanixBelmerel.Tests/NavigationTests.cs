/*
 * Tests how NavigationFrame and PageBase move between registered pages and hand parameters,
 * lifecycle calls and requests to each page's view logic. RecordingLogic logs every lifecycle call
 * its page makes and can veto leaving. Each page class creates one logic type, and
 * StartWithFirstPage builds the app as a host would. The tests follow parameters parsed from query
 * strings, the back stack and saved page state. They also cover requests routed through the page
 * or the root frame, platform dialogs, the browser and sharing, translations keyed by view id, and
 * the debug-mode state round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// A view logic that records what its page asks of it.
    /// </summary>
    public class RecordingLogic : ViewLogicBase
    {
        /// <summary>
        /// Each lifecycle call appends its name here, so tests can compare the exact order of
        /// calls.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// When true, NavigatingFromAsync answers false and the page stays.
        /// </summary>
        public bool Veto;

        public override Task LoadDataAsync() { Calls.Add("Load"); return Task.CompletedTask; }
        public override Task RefreshDataAsync() { Calls.Add("Refresh"); return Task.CompletedTask; }
        public override void NavigatedFrom(bool isBackNavigation) => Calls.Add("From");
        public override Task<bool> NavigatingFromAsync(bool isBackNavigation) { Calls.Add("Leaving"); return Task.FromResult(!Veto); }
        /// <summary>
        /// Exposes the protected ViewActionRequestTarget so tests can raise requests the way the
        /// logic would.
        /// </summary>
        public Task Raise(ViewRequestArgs args) => ViewActionRequestTarget(args);
    }

    /// <summary>
    /// The registration id is the name that requests navigate to and the prefix of this page's
    /// translation keys.
    /// </summary>
    [ViewRegistration("First", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class FirstPage : PageBase
    {
        protected override ViewLogicBase CreateViewLogic() => new FirstLogic();
        public RecordingLogic VL => (RecordingLogic)BindingContext;
    }

    public class FirstLogic : RecordingLogic
    {
        /// <summary>
        /// Declaring a key in Parameters is what lets navigation fill it; undeclared keys are
        /// dropped, as c is in the first test below.
        /// </summary>
        public override void Initialize() => Parameters["title"] = null;
    }

    [ViewRegistration("Second", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class SecondPage : PageBase
    {
        protected override ViewLogicBase CreateViewLogic() => new SecondLogic();
        public RecordingLogic VL => (RecordingLogic)BindingContext;
    }

    public class SecondLogic : RecordingLogic
    {
        public override void Initialize()
        {
            Parameters["a"] = null;
            Parameters["b"] = null;
        }
    }

    /// <summary>
    /// Counts the logics its page creates; its state holds a type the serializer does not know.
    /// </summary>
    [ViewRegistration("Counted", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class CountedPage : PageBase
    {
        /// <summary>
        /// Static, so it counts across instances; the test resets it to zero before navigating.
        /// </summary>
        public static int Created;
        protected override ViewLogicBase CreateViewLogic() { Created++; return new UnserializableLogic(); }
    }

    public class UnserializableLogic : RecordingLogic
    {
        /// <summary>
        /// The debug-mode round trip of this state fails, and the last test checks that navigation
        /// still succeeds.
        /// </summary>
        public override void SaveState(Dictionary<string, object> state) => state["unknown"] = new Version(1, 0);
    }

    public class NavigationTests
    {
        /// <summary>
        /// The app with a NavigationFrame as RootFrame and its first page shown, as the host starts it.
        /// </summary>
        internal static async Task<NavigationFrame> StartWithFirstPage(string parameter = "title=Hello")
        {
            var app = TestApp.Start();
            var first = new FirstPage();
            var frame = new NavigationFrame("Root", first);
            FormsPlatform.Attach(frame);
            app.RootFrame = frame;
            // NavigatedToAsync with New is sent by hand, after attaching and setting RootFrame, so
            // the first page's logic loads with the parameter.
            await first.NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, parameter));
            return frame;
        }

        [Fact]
        public async Task NavigateAsyncHandsTheDeclaredParametersToTheNewPagesLogicAndLoadsIt()
        {
            var frame = await StartWithFirstPage();
            var first = (FirstPage)frame.CurrentPage;

            // The query gives a=1 and b=x=y, because a pair is split only at its first '='. c is
            // dropped because SecondLogic declares only a and b.
            Assert.True(await frame.NavigateAsync(typeof(SecondPage), "a=1&b=x=y&c=3"));

            var logic = ((SecondPage)frame.CurrentPage).VL;
            Assert.Equal("1", logic.Parameters["a"]);
            Assert.Equal("x=y", logic.Parameters["b"]);
            Assert.False(logic.Parameters.ContainsKey("c"));
            // A new page gets only Load, while the page it replaces gets From.
            Assert.Equal(new[] { "Load" }, logic.Calls);
            Assert.Contains("From", first.VL.Calls);
            Assert.True(frame.CanGoBack);
        }

        [Fact]
        public async Task GoBackAsyncAsksTheLeftPageOnceAndRefreshesThePageReturnedTo()
        {
            var frame = await StartWithFirstPage();
            var first = (FirstPage)frame.CurrentPage;
            await frame.NavigateAsync(typeof(SecondPage), "a=1");
            var second = (SecondPage)frame.CurrentPage;
            var secondLogic = second.VL;

            secondLogic.Veto = true;
            // The veto makes GoBackAsync return false and keeps the second page current.
            Assert.False(await frame.GoBackAsync());
            Assert.Same(second, frame.CurrentPage);

            secondLogic.Veto = false;
            secondLogic.Calls.Clear();
            Assert.True(await frame.GoBackAsync());
            Assert.Same(first, frame.CurrentPage);
            // Leaving, which asks for the veto, comes before From; the page returned to gets
            // Refresh rather than Load.
            Assert.Equal(new[] { "Leaving", "From" }, secondLogic.Calls);
            Assert.Equal("Refresh", first.VL.Calls[^1]);
            Assert.False(frame.CanGoBack);

            // A back request at the root leaves the root page alone.
            first.VL.Calls.Clear();
            await first.VL.Raise(new NavigateBackRequestArgs());
            Assert.Empty(first.VL.Calls);
            Assert.Same(first, frame.CurrentPage);

            // Popping to the root tells the page left and refreshes the root, which a later push leaves.
            await frame.NavigateAsync(typeof(SecondPage), "a=1");
            await frame.NavigateAsync(typeof(SecondPage), "a=2");
            var top = ((SecondPage)frame.CurrentPage).VL;
            first.VL.Calls.Clear();
            await frame.PopToRootAsync();
            // Skip(1) passes over the Load of the top page.
            Assert.Equal(new[] { "Leaving", "From" }, top.Calls.Skip(1));
            Assert.Equal(new[] { "Refresh" }, first.VL.Calls);
            await frame.NavigateAsync(typeof(SecondPage));
            // The later push calls Leaving and From on the root, after the Refresh it got from the
            // pop.
            Assert.Equal(new[] { "Refresh", "Leaving", "From" }, first.VL.Calls);
        }

        [Fact]
        public async Task APageLeftForwardIsRestoredFromItsSavedStateWhenANewInstanceArrivesByBack()
        {
            var frame = await StartWithFirstPage("title=Saved title");
            await frame.NavigateAsync(typeof(SecondPage), "a=1");

            // Leaving forward saves the first page's state under its type's full name, both in the
            // frame's PageStates and within that page state.
            var pageState = AppStateManager.Current.GetFrameState(frame).PageStates[typeof(FirstPage).FullName];
            Assert.Equal("Saved", pageState[typeof(FirstPage).FullName]);

            var restored = new FirstPage { NavigationService = frame };
            // A new instance reached by Back with no parameter gets the title from the saved state
            // and is refreshed, not loaded.
            await restored.NavigatedToAsync(new NavigationEventArgs(NavigationMode.Back, null));

            Assert.Equal("Saved title", restored.VL.Parameters["title"]);
            Assert.Equal(new[] { "Refresh" }, restored.VL.Calls);
        }
    
        [Fact]
        public async Task NavigationRequestsOfALogicGoThroughItsPageAndGlobalOnesThroughTheRootFrame()
        {
            var frame = await StartWithFirstPage();
            XamarinFormsApplicationBase.Current.Initialize();
            var first = (FirstPage)frame.CurrentPage;

            // A NavigateTo request goes through the logic's own page and frame, and the dictionary
            // fills the declared parameters.
            await first.VL.Raise(new NavigateToRequestArgs("Second", new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }));
            var second = (SecondPage)frame.CurrentPage;
            Assert.Equal(new[] { "1", "2" }, new[] { second.VL.Parameters["a"], second.VL.Parameters["b"] });
            await second.VL.Raise(new NavigateBackRequestArgs());
            Assert.Same(first, frame.CurrentPage);

            var otherFirst = new FirstPage();
            var other = new NavigationFrame("Other", otherFirst);
            await otherFirst.NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, null));
            // A global request from a page in another frame navigates the RootFrame and leaves
            // that other frame unchanged.
            await otherFirst.VL.Raise(new GlobalNavigationRequestArgs("Second", new Dictionary<string, string> { { "a", "global" } }));
            Assert.Same(otherFirst, other.CurrentPage);
            Assert.Equal("global", ((SecondPage)frame.CurrentPage).VL.Parameters["a"]);
            other.Dispose();
        }

        [Fact]
        public async Task MessageBoxBrowserAndShareRequestsReachThePlatform()
        {
            var frame = await StartWithFirstPage();
            var logic = ((FirstPage)frame.CurrentPage).VL;
            var buttons = new List<string>();
            // The answer records the button pair and says yes only when the accept button is "Ja",
            // so OkCancel gets Cancel and YesNo gets Yes.
            FormsPlatform.AlertAnswer = args => { buttons.Add(args.Accept + "/" + args.Cancel); return args.Accept == "Ja"; };
            try
            {
                var requests = new[] { MessageButton.Ok, MessageButton.OkCancel, MessageButton.YesNo }.Select(b => new MessageBoxRequestArgs("Caption", "Text", b)).ToList();
                foreach (var request in requests)
                    await logic.Raise(request);
                Assert.Equal(new[] { MessageResult.Ok, MessageResult.Cancel, MessageResult.Yes }, requests.Select(r => r.Result));
                // Ok shows a lone Cancel button labelled Ok, and YesNo shows Ja and Nein.
                Assert.Equal(new[] { "/Ok", "Ok/Cancel", "Ja/Nein" }, buttons);
                // YesNoCancel throws NotImplementedException.
                await Assert.ThrowsAsync<NotImplementedException>(() => logic.Raise(new MessageBoxRequestArgs("Caption", "Text", MessageButton.YesNoCancel)));
            }
            finally
            {
                FormsPlatform.AlertAnswer = _ => true;
            }

            await logic.Raise(new WebBrowserRequestArgs("https://example.org/help"));
            Assert.Equal("https://example.org/help", Browser.LastOpenedUri);

            Share.LastFiles = null;
            // An empty file list shares nothing and leaves LastFiles null; one or more files are
            // shared together with the request's title.
            await logic.Raise(new ShareFilesRequestArgs("Nothing", new List<string>()));
            Assert.Null(Share.LastFiles);
            await logic.Raise(new ShareFilesRequestArgs("One", new List<string> { "/data/a.txt" }));
            Assert.Equal(new[] { "/data/a.txt" }, Share.LastFiles);
            await logic.Raise(new ShareFilesRequestArgs("Two", new List<string> { "/data/a.txt", "/data/b.txt" }));
            Assert.Equal(new[] { "/data/a.txt", "/data/b.txt" }, Share.LastFiles);
            Assert.Equal("Two", Share.LastTitle);
        }

        [Fact]
        public async Task APagesViewIDPrefixesItsTranslations()
        {
            var frame = await StartWithFirstPage();
            var first = (FirstPage)frame.CurrentPage;

            // The view id is the registration id. Translations are looked up under it, and a key
            // with no translation falls back to the default argument.
            Assert.Equal("First", first.GetViewID());
            Assert.Equal("The first page", first.GetStringTranslation("Title", "default"));
            Assert.Equal("default", first.GetStringTranslation("Greeting", "default"));
        }

        [Fact]
        public async Task DebugModeRoundTripsTheLogicStateWithoutStoppingNavigationWhenItFails()
        {
            var frame = await StartWithFirstPage();
            ((TestApp)XamarinFormsApplicationBase.Current).Debug = true;
            CountedPage.Created = 0;

            Assert.True(await frame.NavigateAsync(typeof(CountedPage), null));

            Assert.Equal(2, CountedPage.Created);
            Assert.Equal(new[] { "Load" }, ((RecordingLogic)frame.CurrentPage.BindingContext).Calls);
        }
    }
}
