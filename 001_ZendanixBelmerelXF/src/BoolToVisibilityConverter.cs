/*
 * Turns a boolean binding value into a boolean result, passed through or inverted by a numeric
 * parameter. Parameter 1 inverts; any other number, a missing parameter or text that does not
 * parse leaves the value as is. ConvertBack applies the same rule, so converting a value and
 * converting it back with the same parameter returns it unchanged.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// Bool to visibility converter.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A nullable bool that holds a value reaches this method boxed as a plain bool. A null one
        /// arrives as null and takes the outer else branch.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo ci)
        {
            if (value is bool || value is bool?)
            {
                bool b;
                if (value is bool)
                {
                    b = (bool)value;
                }
                else if (value is bool?)
                {
                    bool? b1 = (bool?)value;
                    if (b1.HasValue)
                    {
                        b1 = (bool?)value;
                        b = b1.Value;
                    }
                    else
                    {
                        b = false;
                    }
                }
                else
                {
                    b = false;
                }

                int x = 0;
                if (parameter != null)
                {
                    // TryParse leaves x at 0 when the text is not an integer, so "abc" behaves
                    // like no parameter, and so does "2".
                    Int32.TryParse(parameter.ToString(), out x);
                }

                // The result is b exclusive-or (x == 1): true with no parameter gives true, and
                // true with parameter "1" gives false.
                if (b)
                {
                    return x == 1 ? false : true;
                }
                else
                {
                    return x == 1 ? true : false;
                }
            }
            else
            {
                // Non-bool input is read as false, so the result is true only when the parameter
                // is 1.
                int x = 0;
                if (parameter != null)
                {
                    Int32.TryParse(parameter.ToString(), out x);
                }

                return x == 1 ? true : false;
            }
        }

        /// <summary>
        /// Undoes Convert: true gives true, or false when inverted with parameter 1. Non-bool input
        /// gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo ci)
        {
            if (value is bool)
            {
                int x = 0;
                if (parameter != null)
                {
                    Int32.TryParse(parameter.ToString(), out x);
                }

                if ((bool)value)
                {
                    return x == 1 ? false : true;
                }
                else
                {
                    return x == 1 ? true : false;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
