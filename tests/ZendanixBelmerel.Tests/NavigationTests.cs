using System.Threading.Tasks;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;

namespace ZendanixBelmerel.Tests
{
    [ViewRegistration("First", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class FirstPage : PageBase
    {
        protected override ViewLogicBase CreateViewLogic() => new FirstLogic();
    }

    public class FirstLogic : ViewLogicBase
    {
        public override void Initialize() => Parameters["title"] = null;
    }

    [ViewRegistration("Second", DeviceFormEnum.Phone, DevicePlatformEnum.AndroidPhone)]
    public class SecondPage : PageBase
    {
        protected override ViewLogicBase CreateViewLogic() => new SecondLogic();
    }

    public class SecondLogic : ViewLogicBase
    {
        public bool Loaded;

        public override void Initialize() => Parameters["key"] = null;

        public override Task LoadDataAsync()
        {
            Loaded = true;
            return Task.CompletedTask;
        }
    }

    public class NavigationTests
    {
        [Fact]
        public async Task NavigateAsyncHandsTheParameterToTheNewPagesLogicAndLoadsIt()
        {
            var app = TestApp.Start();
            var first = new FirstPage();
            var frame = new NavigationFrame("Root", first);
            FormsPlatform.Attach(frame);
            app.RootFrame = frame;
            await first.NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, null));

            await frame.NavigateAsync(typeof(SecondPage), "key=value");

            var logic = Assert.IsType<SecondLogic>(Assert.IsType<SecondPage>(frame.CurrentPage).BindingContext);
            Assert.Equal("value", logic.Parameters["key"]);
            Assert.True(logic.Loaded);
        }
    }
}
