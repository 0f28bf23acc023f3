/*
 * A XAML markup extension that returns the value given for the current runtime platform name,
 * recognising Android, iOS and UWP. Each platform property sets a flag when assigned. ProvideValue
 * can therefore tell an unassigned platform, which falls back to Default, from one deliberately
 * set to null, which yields null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Device platform extension.
    /// </summary>
    [ContentProperty("Default")]
    public class DevicePlatformExtension : IMarkupExtension
    {
        object _android;
        /// <summary>
        /// Only the setters turn these flags on, so each instance starts with every platform
        /// unassigned.
        /// </summary>
        bool _android_set;
        object _iOS;
        bool _iOS_set;
        object _uwp;
        bool _uwp_set;

        public object Android
        {
            get
            {
                return _android;
            }

            set
            {
                _android = value;
                _android_set = true;
            }
        }

        public object iOS
        {
            get
            {
                return _iOS;
            }

            set
            {
                _iOS = value;
                _iOS_set = true;
            }
        }
        public object UWP
        {
            get
            {
                return _uwp;
            }

            set
            {
                _uwp = value;
                _uwp_set = true;
            }
        }

        /// <summary>
        /// Default is the content property, so a value written as element content becomes the
        /// fallback for any platform with no value set.
        /// </summary>
        public object Default { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // RuntimePlatform is compared to the framework's platform name constants; any other
            // platform name returns Default.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return _android_set ? Android : Default;
                case Device.iOS:
                    return _iOS_set ? iOS : Default;
                case Device.UWP:
                    return _uwp_set ? UWP : Default;
                default:
                    return Default;
            }
        }
    }
}
