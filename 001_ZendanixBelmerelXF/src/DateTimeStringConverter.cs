/*
 * Formats a date value as text with the general date and long time pattern, accepting DateTime and
 * DateTimeOffset, plain or nullable. The parameter, when given, is the text shown for null or for
 * any other type of value; otherwise those give an empty string. Offsets are shown in the device's
 * local time, and a target type other than string gets null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Date time string converter.
    /// </summary>
    public class DateTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (targetType != typeof(string))
            {
                return null;
            }

            // Fallback text for null or unsupported values; it stays empty when no parameter is
            // given.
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
                // string.Format without a provider uses the thread's current culture rather than
                // ci, so "G" follows the device settings.
                return string.Format("{0:G}", value);
            }
            else if (value is DateTime?)
            {
                DateTime? x = (DateTime?)value;
                if (x.HasValue)
                {
                    return string.Format("{0:G}", x.Value);
                }
                else
                {
                    return s;
                }
            }
            else if (value is DateTimeOffset)
            {
                DateTimeOffset x = (DateTimeOffset)value;
                return string.Format("{0:G}", x.LocalDateTime);
            }
            else if (value is DateTimeOffset?)
            {
                DateTimeOffset? x = (DateTimeOffset?)value;
                if (x.HasValue)
                {
                    return string.Format("{0:G}", x.Value.ToLocalTime());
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
