/*
 * Negates bool values for bindings in both directions; a value that is not a bool, including null,
 * becomes null.
 */
using System;
using Xamarin.Forms;
using Zendanix.Belmerel.Shared;
using System.Globalization;

namespace Zendanix.Belmerel.XF
{
    public class BoolNegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo ci)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return null;
        }

        /// <summary>
        /// The same negation makes a two-way round trip give back the original value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo ci)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return null;
        }
    }
}
