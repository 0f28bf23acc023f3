/*
 * Shows the time-of-day part of a TimeSpan as a clock time in the current culture's short time
 * pattern, by placing its hours, minutes and seconds on today's date. Null or a value of another
 * type returns the parameter's text, or an empty string when there is no parameter. A target type
 * other than string gets null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Time span to short string converter.
    /// </summary>
    public class TimeSpanToShortStringConverter : IValueConverter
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
                TimeSpan ts = (TimeSpan)value;
                DateTime dt = DateTime.Now;
                // Days are dropped, so 1 day 2 h shows as the clock time 2:00. A negative span has
                // negative components, which the DateTime constructor rejects with
                // ArgumentOutOfRangeException.
                dt = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds);
                return string.Format("{0:t}", dt);
            }
            else if (value is TimeSpan?)
            {
                TimeSpan ts = ((TimeSpan?)value).Value;
                DateTime dt = DateTime.Now;
                dt = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds);
                return string.Format("{0:t}", dt);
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
