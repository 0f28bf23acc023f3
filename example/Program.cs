// The host's part that a phone's app class does: start Xamarin.Forms and one platform implementation
// (here on their stand-ins), create the app, show its first page, navigate, and stop.
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Zendanix.Belmerel.XF;
using ZendanixBelmerel.Example;

// The first argument is compared in lower case, so "iOS" and "IOS" both select iOS; no argument,
// or anything but "ios" or "uwp", starts Android.
string platform = args.Length > 0 ? args[0].ToLowerInvariant() : "android";
switch (platform)
{
    case "ios":
        Devices.StartIos();
        FormsPlatform.Init(Device.iOS, TargetIdiom.Phone);
        break;
    case "uwp":
        Devices.StartUwp();
        FormsPlatform.Init(Device.UWP, TargetIdiom.Desktop);
        break;
    default:
        Devices.StartAndroid();
        FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
        break;
}
// An alert with only a cancel button has Accept null, so Cancel is passed as the accept label with
// a null cancel, and AskOnConsole returns true without prompting.
FormsPlatform.AlertAnswer = alert => Devices.AskOnConsole(alert.Accept ?? alert.Cancel, alert.Accept == null ? null : alert.Cancel);

var app = new ExampleApp();
app.Initialize();
app.Activated(ApplicationExecutionState.NotRunning);
Console.WriteLine($"Platform {app.CurrentDevicePlatform} ({app.CurrentDeviceForm}) on {app.DeviceName}, {app.DeviceSKU}, {app.OS}");

var home = new HomePage();
var frame = new NavigationFrame("Root", home);
FormsPlatform.Attach(frame);
app.RootFrame = frame;
await home.NavigatedToAsync(new Zendanix.Belmerel.XF.NavigationEventArgs(NavigationMode.New, "user=Anna"));
Console.WriteLine($"{home.Title}: {home.Text}");

await ((HomeLogic)home.BindingContext).OpenDetailsAsync("42");
// OpenDetailsAsync has been awaited, so the frame's current page is expected to be the DetailsPage
// it navigated to.
var details = (DetailsPage)frame.CurrentPage;
Console.WriteLine($"{details.Title}: {details.Text}");
Console.WriteLine($"Kept: {await ((DetailsLogic)details.BindingContext).AskToKeepAsync()}");

app.Deactivated();
// The check looks for the file "_appState.xml" in LocalFolder after Deactivated.
Console.WriteLine($"State saved: {File.Exists(Path.Combine(app.LocalFolder.FullPath, "_appState.xml"))}");
