using System;
using System.IO;
using Android.OS;
using Android.Stub;
using Foundation;
using UIKit;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.UI.Popups;
using Zendanix.Belmerel.XFDroidPlatform;
using Zendanix.Belmerel.XFiOSPlatform;
using Zendanix.Belmerel.XFUWPPlatform;

namespace ZendanixBelmerel.Example
{
    /// <summary>
    /// Starts one platform implementation on its stand-in, with a device described the way the
    /// device itself would report it.
    /// </summary>
    public static class Devices
    {
        public static void StartAndroid()
        {
            Build.Host = "pixel-5";
            Build.Manufacturer = "google";
            Build.Model = "Pixel 5";
            Build.VERSION.SdkInt = (BuildVersionCodes)30;
            AndroidDevice.VersionName = "1.0.0.0";
            XFDroidImplementation.Init();
        }

        public static void StartIos()
        {
            // The app's sandbox: Documents (the Personal folder), Library and tmp beside it.
            string home = Path.Combine(Path.GetTempPath(), "ExampleiOSHome");
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", home);
            UIDevice.CurrentDevice.Name = "Anna's iPhone";
            UIDevice.CurrentDevice.Model = "iPhone";
            NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] = new NSString("1.0");
            XFiOSImplementation.Init();
        }

        public static void StartUwp()
        {
            EasClientDeviceInformation.DeviceFriendlyName = "ANNA-PC";
            EasClientDeviceInformation.DeviceSystemSku = "Surface_Laptop_4";
            EasClientDeviceInformation.DeviceOperatingSystem = "WINDOWS";
            MessageDialog.Answer = dialog => AskOnConsole(dialog.Commands[0].Label, dialog.Commands.Count > 1 ? dialog.Commands[1].Label : null) ? dialog.Commands[0] : dialog.Commands[1];
            XFUWPImplementation.Init();
        }

        /// <summary>
        /// Reads the answer from the console: the accept button unless the cancel button's first
        /// letter is typed. One button needs no answer.
        /// </summary>
        public static bool AskOnConsole(string accept, string cancel)
        {
            if (cancel == null)
                return true;

            Console.Write($"{accept} or {cancel}? ");
            string answer = Console.ReadLine();
            return string.IsNullOrEmpty(answer) || !answer.StartsWith(cancel.Substring(0, 1), StringComparison.OrdinalIgnoreCase);
        }
    }
}
