/*
 * Writes a TimeSpan with the general short pattern when the target is a string, and returns null
 * for any other target type. Null or a value of another type returns the parameter's text, or an
 * empty string when there is no parameter.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Time span to string converter.
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (targetType != typeof(string))
            {
                return null;
            }

            if (value == null)
            {
                if (parameter != null)
                {
                    return parameter.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            if (value is TimeSpan)
            {
                // The general short format leaves out zero days, so 2 h 5 min 3 s gives "2:05:03".
                return string.Format("{0:g}", value);
            }
            else if (value is TimeSpan?)
            {
                // A negative span keeps its sign, so minus 90 seconds gives "-0:01:30". Fractional
                // seconds appear only when present, using the current culture's decimal separator.
                return string.Format("{0:g}", ((TimeSpan?)value).Value);
            }
            else
            {
                if (parameter != null)
                {
                    return parameter.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
