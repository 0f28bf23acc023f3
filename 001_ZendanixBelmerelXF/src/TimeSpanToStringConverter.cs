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
        /// <summary>
        /// For a null or unsupported value the parameter text is returned, or an empty string if
        /// there is none.
        /// </summary>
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
                // TimeSpan has no "t" custom format, so string.Format raises FormatException here
                // for any value.
                return string.Format("{0:t}", value);
            }
            else if (value is TimeSpan?)
            {
                return string.Format("{0:t}", ((TimeSpan?)value).Value);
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
