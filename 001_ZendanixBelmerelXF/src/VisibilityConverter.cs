/*
 * Reduces a binding value of many types to a visible or hidden boolean, which the parameter
 * "revert" can invert. A bool is used as is, an int or long is visible when non-zero, a string
 * when it is non-empty, and any other value when it is not null. ConvertBack returns null.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Visibility converter.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            bool visible = false;
            bool reverse = false;

            // Nullable bools, ints and longs that hold a value reach here boxed as their plain
            // type. A null one arrives as null and ends in the last branch as hidden.
            if (value is bool || value is bool?)
            {
                if (value is bool)
                {
                    visible = (bool)value;
                }
                else if (value is bool?)
                {
                    if (((bool?)value).HasValue)
                    {
                        visible = ((bool?)value).Value;
                    }
                    else
                    {
                        visible = false;
                    }
                }
                else
                {
                    visible = false;
                }
            }
            else if (value is int || value is int?)
            {
                if (value is int)
                {
                    visible = (int)value != 0 ? true : false;
                }
                else if (value is int?)
                {
                    if (((int?)value).HasValue)
                    {
                        visible = ((int?)value).Value != 0;
                    }
                    else
                    {
                        visible = false;
                    }
                }
                else
                {
                    visible = false;
                }
            }
            else if (value is long || value is long?)
            {
                if (value is long)
                {
                    visible = (long)value != 0 ? true : false;
                }
                else if (value is long?)
                {
                    if (((long?)value).HasValue)
                    {
                        visible = ((long?)value).Value != 0;
                    }
                    else
                    {
                        visible = false;
                    }
                }
                else
                {
                    visible = false;
                }
            }
            else if (value is string)
            {
                visible = !string.IsNullOrEmpty((string)value);
            }
            else
            {
                // Every other type counts as visible when it is not null, so a double or decimal
                // zero is visible, unlike an int zero.
                visible = value != null;
            }

            // The parameter is lowered before comparing, so "Revert" also inverts; any other text
            // leaves the value as is.
            if (parameter != null && parameter.ToString().ToLower() == "revert")
            {
                reverse = true;
            }
            else
            {
                reverse = false;
            }

            // Without "revert" a visible value gives true and a hidden one gives false; "revert"
            // inverts that.
            if (visible)
            {
                return reverse ? false : true;
            }
            else
            {
                return reverse;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
