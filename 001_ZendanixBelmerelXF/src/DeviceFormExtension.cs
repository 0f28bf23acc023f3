/*
 * A XAML markup extension that picks one of several values by the device idiom reported at the
 * moment ProvideValue runs. Each idiom property records that it was assigned. An idiom whose
 * property was never set falls back to Default, while one explicitly set to null yields null.
 * Because Default is the content property, element content written inside the extension becomes
 * that fallback.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Device form extension.
    /// </summary>
    [ContentProperty("Default")]
    public class DeviceFormExtension : IMarkupExtension
    {
        object _phone;
        /// <summary>
        /// The set flags tell an assigned value apart from the null that an unassigned field also
        /// holds. Only the property setters turn them on.
        /// </summary>
        bool _phone_set;
        object _tablet;
        bool _tablet_set;
        object _desktop;
        bool _desktop_set;
        object _surface;
        bool _surface_set;

        public object Phone
        {
            get
            {
                return _phone;
            }

            set
            {
                _phone = value;
                _phone_set = true;
            }
        }

        public object Tablet
        {
            get
            {
                return _tablet;
            }

            set
            {
                _tablet = value;
                _tablet_set = true;
            }
        }

        public object Desktop
        {
            get
            {
                return _desktop;
            }

            set
            {
                _desktop = value;
                _desktop_set = true;
            }
        }

        public object Surface
        {
            get
            {
                return _surface;
            }

            set
            {
                _surface = value;
                _surface_set = true;
            }
        }

        public object Default { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Device.Idiom)
            {
                // TV devices are served from Surface; any idiom not listed gets Default.
                case TargetIdiom.Desktop:
                    return _desktop_set ? Desktop : Default;
                case TargetIdiom.Phone:
                    return _phone_set ? Phone : Default;
                case TargetIdiom.TV:
                    return _surface_set ? Surface : Default;
                case TargetIdiom.Tablet:
                    return _tablet_set ? Tablet : Default;
                default:
                    return Default;
            }
        }
    }
}
