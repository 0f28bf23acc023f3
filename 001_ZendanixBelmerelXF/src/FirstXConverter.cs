/*
 * Takes the first N items of any enumerable binding value, reading N from the parameter, and
 * returns them as a new list. Anything that is not enumerable gives null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    using Xamarin.Forms;

    /// <summary>
    /// First x converter.
    /// </summary>
    public class FirstXConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            if (value is IEnumerable)
            {
                int x;
                // A missing, non-integer or negative count gives an empty list. A count larger
                // than the sequence gives all of its items.
                if (parameter == null || !int.TryParse(parameter.ToString(), out x))
                {
                    x = 0;
                }

                IEnumerable o = (IEnumerable)value;
                List<object> list = new List<object>();
                IEnumerator e = o.GetEnumerator();

                // Only as many items as requested are pulled from the enumerator, so a lazy
                // sequence is not read to the end.
                for (int i = 0; i < x && e.MoveNext(); i++)
                {
                    list.Add(e.Current);
                }

                return list;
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
