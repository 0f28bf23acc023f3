// Stands in for Xamarin.iOS' UIKit (the device and the running application): the device's name, model,
// idiom, vendor identifier and battery, the status bar's orientation, the idle timer and the key
// window are plain state a test fills. As on a device, the battery reads -1 and Unknown while
// monitoring is off.
using Foundation;

namespace UIKit
{
    public enum UIUserInterfaceIdiom
    {
        Phone,
        Pad
    }

    public enum UIDeviceBatteryState
    {
        Unknown,
        Unplugged,
        Charging,
        Full
    }

    public enum UIInterfaceOrientation
    {
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        Unknown
    }

    public class UIDevice : NSObject
    {
        private float _batteryLevel;
        private UIDeviceBatteryState _batteryState;

        public static UIDevice CurrentDevice { get; set; } = new UIDevice();

        public NSUuid IdentifierForVendor { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public UIUserInterfaceIdiom UserInterfaceIdiom { get; set; }
        public bool BatteryMonitoringEnabled { get; set; }

        /// <summary>0.0 (empty) to 1.0 (full).</summary>
        public float BatteryLevel
        {
            get { return BatteryMonitoringEnabled ? _batteryLevel : -1; }
            set { _batteryLevel = value; }
        }

        public UIDeviceBatteryState BatteryState
        {
            get { return BatteryMonitoringEnabled ? _batteryState : UIDeviceBatteryState.Unknown; }
            set { _batteryState = value; }
        }
    }

    public class UIApplication : NSObject
    {
        public static UIApplication SharedApplication { get; set; } = new UIApplication();

        public UIInterfaceOrientation StatusBarOrientation { get; set; }
        public bool IdleTimerDisabled { get; set; }
        public UIWindow KeyWindow { get; set; }
    }

    public class UIWindow : NSObject
    {
        public UIViewController RootViewController { get; set; }
    }

    public class UIViewController : NSObject
    {
        public UIViewController PresentedViewController { get; set; }
    }

    public class UINavigationController : UIViewController
    {
        public UIViewController TopViewController { get; set; }
    }

    public class UITabBarController : UIViewController
    {
        public UIViewController SelectedViewController { get; set; }
    }
}
