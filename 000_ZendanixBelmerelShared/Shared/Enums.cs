/*
 * Shared enums for message boxes, screen orientation, device form and platform, performance,
 * interaction mode and power status. DeviceFormEnum, DevicePlatformEnum and PowerStatusEnum use
 * power-of-two values, so their members combine with |.
 */
using System;

namespace Zendanix.Belmerel.Shared
{
    public enum MessageButton
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageResult
    {
        Ok,
        Cancel,
        Yes,
        No,
        Accept
    }

    /// <summary>
    /// Each platform reports the orientation in its own terms.
    /// </summary>
    public enum ScreenOrientationEnum
    {
        /// <summary>
        /// Unknown is last, with the value 10, so a default ScreenOrientationEnum reads Portrait,
        /// not Unknown.
        /// </summary>
        Portrait,
        PortraitFlip,
        PortraitFlipped,
        PortraitUp,
        PortraitDown,
        Landscape,
        LandscapeFlip,
        LandscapeFlipped,
        LandscapeLeft,
        LandscapeRight,
        Unknown
    }

    [Flags]
    public enum DeviceFormEnum
    {
        /// <summary>
        /// Because Unknown is 0, HasFlag(Unknown) is true for every value.
        /// </summary>
        Unknown = 0,
        Phone = 1,
        Tablet = 2,
        Desktop = 4,
        Mini = 8,
        IoT = 16,
        DesktopPC = 32,
        MobilePhone = 64,
        SmartTV = 128,
        Watch = 256
    }

    [Flags]
    public enum DevicePlatformEnum
    {
        /// <summary>
        /// No member has the value 0, so a default value such as an unset CurrentDevicePlatform
        /// matches no name.
        /// </summary>
        AndroidPhone = 1,
        iOS = 2,
        Win32 = 4
    }

    public enum DevicePerformanceLevelEnum
    {
        /// <summary>
        /// Declared from lowest to highest, 0 to 4, so levels can be compared with &lt; and &gt;.
        /// </summary>
        Low,
        Medium,
        Good,
        High,
        Best
    }

    public enum UserInteractionModeEnum
    {
        Touch,
        Mouse
    }

    /// <summary>
    /// For example, UsbCable | Charging gives 17. None is the default Status of a new PowerInfo.
    /// </summary>
    [Flags]
    public enum PowerStatusEnum
    {
        None = 0,
        UsbCable = 1,
        AcAdapter = 2,
        Wireless = 4,
        MainPower = 8,
        Charging = 16,
        Discharging = 32,
        Idle = 64,
        BatteryPower = 128,
        BatteryAvailable = 256,
        Low = 512
    }
}
