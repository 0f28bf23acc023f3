/*
 * Formats a binding value with the format string given as the parameter. It returns null when the
 * target is neither string nor object, when the parameter is not a string, or when the value is
 * null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Format converter.
    /// </summary>
    public class FormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (!(targetType == typeof(string) || targetType == typeof(object)) || !(parameter is string) || value == null)
            {
                return null;
            }

            if (parameter == null)
            {
                return value.ToString();
            }
            else
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                // The inner call builds a composite format, so parameter "N2" becomes "{0:N2}" and
                // 3.14159 formats as "3.14" in the current culture.
                return string.Format(string.Format("{{0:{0}}}", parameter.ToString()), value);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
