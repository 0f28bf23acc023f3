/*
 * Adapts a DateTimeOffset property to a control that edits a DateTime. Convert hands out the local
 * wall-clock time, and ConvertBack wraps the edited DateTime in a new offset. Both directions
 * return null unless the requested target type is exactly the other side's type.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// DateTimeOffset picker converter
    /// </summary>
    public class DateTimeOffsetPickerConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (targetType != typeof(System.DateTime))
            {
                return null;
            }

            if (value is DateTimeOffset)
            {
                var x = (DateTimeOffset)value;
                // LocalDateTime moves the instant into the device's time zone, so an instant
                // stored in UTC is shown as local time.
                return x.LocalDateTime;
            }
            else if (value is DateTimeOffset?)
            {
                var x = (DateTimeOffset?)value;
                if (x.HasValue)
                {
                    return x.Value.LocalDateTime;
                }
                else
                {
                    return parameter;
                }
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (targetType != typeof(System.DateTimeOffset))
            {
                return null;
            }

            if (value is System.DateTime)
            {
                // The offset comes from the DateTime's Kind: a UTC value gets a zero offset, and a
                // local or unspecified one gets the device's local offset.
                return new DateTimeOffset((DateTime)value);
            }
            else
            {
                return null;
            }
        }
    }
}
