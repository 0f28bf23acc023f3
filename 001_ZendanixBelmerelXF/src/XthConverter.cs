/*
 * Picks one item from an enumerable binding value by the zero-based index given in the parameter;
 * anything that is not enumerable gives null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Xamarin.Forms;

    /// <summary>
    /// Xth converter.
    /// </summary>
    public class XthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (value is IEnumerable)
            {
                int x;
                if (parameter == null || !int.TryParse(parameter.ToString(), out x))
                {
                    x = 0;
                }

                // The whole sequence is copied into a list first, so a lazy source is read to the
                // end.
                List<object> list = new List<object>(((IEnumerable)value).Cast<object>());
                // An index past the end is clamped to the last item, so three items with parameter
                // "7" give the third. A missing or non-integer parameter means index 0, and an
                // empty sequence or a negative index gives null.
                if (list.Count - 1 < x)
                {
                    x = list.Count - 1;
                }

                if (x < 0)
                {
                    return null;
                }

                return list[x];
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
