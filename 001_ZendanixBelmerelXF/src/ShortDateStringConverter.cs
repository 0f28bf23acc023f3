/*
 * Formats a date with the short date pattern of the current culture, accepting DateTime and
 * DateTimeOffset, plain or nullable. The parameter, if any, is the text returned for null or for
 * any other type of value; without one an empty string is returned. Only a string target type gets
 * a result; any other target type gets null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Short date string converter.
    /// </summary>
    public class ShortDateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (targetType != typeof(string))
            {
                return null;
            }

            // Fallback text for null and unsupported values.
            string s = string.Empty;
            if (parameter != null)
            {
                s = parameter.ToString();
            }

            if (value == null)
            {
                return s;
            }

            if (value is DateTime)
            {
                // The thread's current culture, not ci, picks the pattern. A DateTime is shown as
                // stored, with no shift to local time.
                return string.Format("{0:d}", value);
            }
            else if (value is DateTime?)
            {
                DateTime? x = (DateTime?)value;
                if (x.HasValue)
                {
                    return string.Format("{0:d}", x.Value);
                }
                else
                {
                    return s;
                }
            }
            else if (value is DateTimeOffset)
            {
                // A boxed DateTimeOffset? arrives here too; it is moved to local time, so the day
                // shown is the device's.
                return string.Format("{0:d}", ((DateTimeOffset)value).ToLocalTime());
            }
            else if (value is DateTimeOffset?)
            {
                DateTimeOffset? x = (DateTimeOffset?)value;
                if (x.HasValue)
                {
                    return string.Format("{0:d}", x.Value.ToLocalTime());
                }
                else
                {
                    return s;
                }
            }
            else
            {
                return s;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
