/*
 * Runs the same navigation checks over four page bases: master-detail and flyout pages that act as
 * root frames, and tabbed and carousel pages pushed on a frame. Show puts a page of any base on
 * screen the way a host would. Each test then raises requests through its RecordingLogic and
 * follows detail frames, delayed tabs, carousel children, message boxes and state restored by
 * Back. Every page here creates FirstLogic, so parameters and calls are read the same way for each
 * base.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;
using NavigationEventArgs = Zendanix.Belmerel.XF.NavigationEventArgs;

namespace ZendanixBelmerel.Tests
{
    // The two root bases carry INavigatable's members without naming it; these pages name it so
    // the tests treat all four bases alike.
    [ViewRegistration("Menu", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class MenuPage : MasterDetailPageBase, INavigatable
    {
        public MenuPage()
        {
            // The bar colors set here are the ones the detail frame copies later.
            Master = new ContentPage { Title = "Menu" };
            BarTextColor = Color.White;
            BarBackColor = Color.Navy;
        }

        protected override ViewLogicBase CreateViewLogic() => new FirstLogic();
    }

    [ViewRegistration("Fly", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class FlyPage : FlyoutPageBase, INavigatable
    {
        public FlyPage()
        {
            Flyout = new ContentPage { Title = "Menu" };
            BarTextColor = Color.White;
            BarBackColor = Color.Navy;
        }

        protected override ViewLogicBase CreateViewLogic() => new FirstLogic();
    }

    [ViewRegistration("Tabs", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class TabsPage : TabbedPageBase
    {
        protected override ViewLogicBase CreateViewLogic() => new FirstLogic();
    }

    [ViewRegistration("Slides", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class SlidesPage : CarouselPageBase
    {
        protected override ViewLogicBase CreateViewLogic() => new FirstLogic();
    }

    public class PageBaseTests
    {
        /// <summary>
        /// Builds a one-entry parameter dictionary for request arguments.
        /// </summary>
        static Dictionary<string, string> P(string key, string value) => new Dictionary<string, string> { [key] = value };

        static RecordingLogic VL(object page) => (RecordingLogic)((BindableObject)page).BindingContext;

        /// <summary>
        /// Shows a page of the given base as an app does: a root base as RootFrame with its first
        /// NavigatedTo from the host, the others pushed on the first page's frame.
        /// </summary>
        static async Task<INavigatable> Show(Type type, string parameter)
        {
            // Whether the type implements INavigationService decides the path: the root bases do,
            // while the tabbed and carousel bases are pushed instead.
            if (!typeof(INavigationService).IsAssignableFrom(type))
            {
                var frame = await NavigationTests.StartWithFirstPage();
                XamarinFormsApplicationBase.Current.Initialize();
                await frame.NavigateAsync(type, parameter);
                return (INavigatable)frame.CurrentPage;
            }
            var app = TestApp.Start();
            app.Initialize();
            var root = (Page)Activator.CreateInstance(type);
            FormsPlatform.Attach(root);
            app.RootFrame = (INavigationService)root;
            await ((INavigatable)root).NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, parameter));
            return (INavigatable)root;
        }

        [Theory]
        [InlineData(typeof(MenuPage))]
        [InlineData(typeof(FlyPage))]
        public async Task AShowDetailPageRequestPutsThePageInANewDetailFrameThatLaterNavigationGoesThrough(Type type)
        {
            var root = await Show(type, "title=Menu");
            var nav = (INavigationService)root;
            // The detail frame is named after the logic type plus "_DetailFrame", has the root as
            // its parent, and copies the root's bar colors.
            await VL(root).Raise(new ShowDetailPageArgs("First", P("title", "One")));
            var first = (FirstPage)nav.CurrentPage;
            var detail = (NavigationFrame)first.Parent;
            Assert.Same(root, detail.Parent);
            Assert.Equal("FirstLogic_DetailFrame", detail.Name);
            Assert.Equal((Color.White, Color.Navy), (detail.BarTextColor, detail.BarBackgroundColor));
            Assert.Equal("One", first.VL.Parameters["title"]);

            // A veto of the current detail page keeps it; without one its frame is disposed.
            first.VL.Veto = true;
            await VL(root).Raise(new ShowDetailPageArgs("Second"));
            Assert.Same(first, nav.CurrentPage);
            first.VL.Veto = false;
            await VL(root).Raise(new ShowDetailPageArgs("Second", P("a", "1")));
            var second = (SecondPage)nav.CurrentPage;
            // The first page's logic gets Leaving twice, once for the vetoed request and once for
            // the accepted one, then From; its disposed frame has no state left.
            Assert.Equal(new[] { "Load", "Leaving", "Leaving", "From" }, first.VL.Calls);
            Assert.Null(AppStateManager.Current.GetFrameState(detail));
            // The new detail frame starts with an empty back stack.
            Assert.False(nav.CanGoBack);

            // The root's requests and the detail pages' global ones go through the new detail frame.
            await VL(root).Raise(new NavigateToRequestArgs("First", P("title", "Two")));
            Assert.Equal("Two", ((FirstPage)nav.CurrentPage).VL.Parameters["title"]);
            await VL(root).Raise(new NavigateBackRequestArgs());
            Assert.Same(second, nav.CurrentPage);
            await second.VL.Raise(new GlobalNavigationRequestArgs("First", P("title", "Three")));
            Assert.Equal("Three", ((FirstPage)nav.CurrentPage).VL.Parameters["title"]);
            // The global request pushed onto the detail frame, so the root can go back to the
            // second page.
            Assert.True(nav.CanGoBack);
            Assert.True(await nav.GoBackAsync());
            Assert.Same(second, nav.CurrentPage);
            Assert.False(nav.CanGoBack);
        }

        [Fact]
        public async Task AddTabLoadsATabAtOnceOrOnItsFirstSelectionAndOnlyLoadedTabsHearNavigation()
        {
            var tabs = (TabsPage)await Show(typeof(TabsPage), "title=Tabs");
            var frame = (NavigationFrame)tabs.NavigationService;
            var root = frame.RootPage;
            var inner = new NavigationFrame("Inner", new ContentPage());
            tabs.Children.Add(inner);
            await inner.NavigateAsync(typeof(SecondPage), "a=0");
            var innerPage = (SecondPage)inner.CurrentPage;

            // The fifth argument delays loading. The last request reuses the id "now" and adds no
            // tab, so four children remain, counting the inner frame tab.
            await VL(tabs).Raise(new AddTabRequestArgs("now", "First", "Now", "now.png", false, P("title", "A")));
            await VL(tabs).Raise(new AddTabRequestArgs("later", "Second", "Later", "later.png", true, P("a", "1")));
            await VL(tabs).Raise(new AddTabRequestArgs("never", "Second", "Never", "never.png", true));
            await VL(tabs).Raise(new AddTabRequestArgs("now", "Second", "Again", "again.png"));
            Assert.Equal(4, tabs.Children.Count);
            var now = (FirstPage)tabs.Children[1];
            var later = (SecondPage)tabs.Children[2];
            var never = (SecondPage)tabs.Children[3];
            Assert.Equal(("Now", "now.png"), (now.Title, ((FileImageSource)now.IconImageSource).File));
            Assert.Equal("A", now.VL.Parameters["title"]);
            // A delayed tab only inherits the tabbed page's logic until it is first selected.
            Assert.Same(VL(tabs), later.BindingContext);
            tabs.CurrentPage = later;
            tabs.CurrentPage = now;
            tabs.CurrentPage = later;
            // The first selection gives the delayed tab its own logic and parameters; selecting it
            // again does not load it a second time, as its single Load shows.
            Assert.Equal("1", later.VL.Parameters["a"]);

            // The push and the first back reach only loaded tabs, with Leaving and From on the
            // push and Refresh on the return.
            await frame.NavigateAsync(typeof(SecondPage));
            await frame.GoBackAsync();
            // This second back leaves the tabbed page itself, giving each loaded tab a second
            // Leaving and From.
            await frame.GoBackAsync();
            var heard = new[] { "Load", "Leaving", "From", "Refresh", "Leaving", "From" };
            Assert.Equal(heard, now.VL.Calls);
            Assert.Equal(heard, later.VL.Calls);
            // The tab that was never selected still has the tabbed page's logic as its
            // BindingContext.
            Assert.Same(VL(tabs), never.BindingContext);

            // Leaving by Back pops the frame tab, removes it and ends its frame.
            Assert.Same(root, frame.CurrentPage);
            // The page inside the frame tab hears Leaving and From; then the tab is removed and
            // its frame has no state left.
            Assert.Equal(new[] { "Load", "Leaving", "From" }, innerPage.VL.Calls);
            Assert.DoesNotContain(inner, tabs.Children);
            Assert.Null(AppStateManager.Current.GetFrameState(inner));
        }

        [Fact]
        public async Task ACarouselLoadsItsLogicWithItsParametersAndLeftByBackTellsAndRemovesItsChildPages()
        {
            var slides = (SlidesPage)await Show(typeof(SlidesPage), "title=Slides");
            var frame = slides.NavigationService;
            Assert.Equal("Slides", VL(slides).Parameters["title"]);
            var slide = new FirstPage { NavigationService = frame };
            // The slide gets its own NavigatedTo, so its logic loads before it is added as a
            // child.
            await slide.NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, null));
            slides.Children.Add(slide);

            await VL(slides).Raise(new NavigateToRequestArgs("Second", P("a", "1")));
            Assert.Equal("1", ((SecondPage)frame.CurrentPage).VL.Parameters["a"]);
            await frame.GoBackAsync();
            // Back at the carousel pops it, which removes all of its children.
            await VL(slides).Raise(new NavigateBackRequestArgs());

            Assert.IsType<FirstPage>(frame.CurrentPage);
            Assert.False(frame.CanGoBack);
            // The carousel gets Load when shown, Leaving and From for the push, Refresh on return,
            // and Leaving and From for Back; the slide hears only From.
            Assert.Equal(new[] { "Load", "Leaving", "From", "Refresh", "Leaving", "From" }, VL(slides).Calls);
            Assert.Equal(new[] { "Load", "From" }, slide.VL.Calls);
            Assert.Empty(slides.Children);
        }

        [Theory]
        [InlineData(typeof(MenuPage))]
        [InlineData(typeof(FlyPage))]
        [InlineData(typeof(TabsPage))]
        [InlineData(typeof(SlidesPage))]
        public async Task MessageBoxRequestsShowTheButtonsAndSetTheAnswer(Type type)
        {
            var page = await Show(type, null);
            var shown = new List<string>();
            var cases = new[]
            {
                (MessageButton.Ok, true, MessageResult.Ok), (MessageButton.OkCancel, true, MessageResult.Ok),
                (MessageButton.OkCancel, false, MessageResult.Cancel), (MessageButton.YesNo, true, MessageResult.Yes),
                (MessageButton.YesNo, false, MessageResult.No),
            };
            try
            {
                foreach (var (buttons, answer, result) in cases)
                {
                    // Each case sets its own answer, and the lambda captures the answer of that
                    // iteration.
                    FormsPlatform.AlertAnswer = a => { shown.Add(a.Title + ":" + a.Accept + "/" + a.Cancel); return answer; };
                    // Result starts at Accept, so the assert shows that handling overwrote it.
                    var request = new MessageBoxRequestArgs("Q", "Text", buttons) { Result = MessageResult.Accept };
                    await VL(page).Raise(request);
                    Assert.Equal(result, request.Result);
                }
                await Assert.ThrowsAsync<NotImplementedException>(() => VL(page).Raise(new MessageBoxRequestArgs("Q", "Text", MessageButton.YesNoCancel)));
            }
            finally
            {
                FormsPlatform.AlertAnswer = _ => true;
            }
            // Ok shows a lone Cancel button labelled Ok, and both OkCancel cases show the same
            // pair.
            Assert.Equal(new[] { "Q:/Ok", "Q:Ok/Cancel", "Q:Ok/Cancel", "Q:Yes/No", "Q:Yes/No" }, shown);
        }

        [Theory]
        [InlineData(typeof(MenuPage))]
        [InlineData(typeof(FlyPage))]
        [InlineData(typeof(TabsPage))]
        [InlineData(typeof(SlidesPage))]
        public async Task APageLeftForwardIsRestoredFromItsSavedStateWhenANewInstanceArrivesByBack(Type type)
        {
            var page = await Show(type, "title=Kept");
            var again = (INavigatable)Activator.CreateInstance(type);
            if (page is INavigationService)
            {
                // A root page, with a detail shown, is left forward by the host and comes back in
                // the app restarted after termination.
                await VL(page).Raise(new ShowDetailPageArgs("Second"));
                // NavigatedFromAsync with New, then Deactivated, saves the state; starting with
                // clean: false keeps that state for the new app.
                await page.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.New, null));
                XamarinFormsApplicationBase.Current.Deactivated();
                var app = TestApp.Start(clean: false);
                app.RootFrame = (INavigationService)again;
                // The activation after a termination comes once the new root is RootFrame, so the
                // new root's Back NavigatedTo finds the saved state.
                app.Activated(ApplicationExecutionState.Terminated);
            }
            else
            {
                await page.NavigationService.NavigateAsync(typeof(SecondPage));
                // The new instance shares the old page's frame, so the state saved there is found.
                again.NavigationService = page.NavigationService;
            }
            await again.NavigatedToAsync(new NavigationEventArgs(NavigationMode.Back, null));

            Assert.Equal("Kept", VL(again).Parameters["title"]);
            // The restored logic has the saved title and gets only Refresh, not Load.
            Assert.Equal(new[] { "Refresh" }, VL(again).Calls);
        }
    }
}
