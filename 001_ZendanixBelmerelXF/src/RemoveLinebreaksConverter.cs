/*
 * Flattens the text of a binding value onto one line, turning each line break into a space. Null
 * stays null, and values that are not strings are read through ToString.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;

    using Xamarin.Forms;

    /// <summary>
    /// Removes Linebreaks and replaces it with a single space.
    /// </summary>
    public class RemoveLinebreaksConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (value == null)
            {
                return null;
            }

            string s;

            if (value is string)
            {
                s = (string)value;
            }
            else
            {
                s = value.ToString();
            }

            // Two-character pairs are replaced before single characters so that each pair gives
            // one space. Even so, "a\r\n\nb" becomes "a  b" with two spaces.
            s = s.Replace("\r\n", " ");
            s = s.Replace("\n\r", " ");
            s = s.Replace("\n", " ");
            s = s.Replace("\r", " ");

            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
