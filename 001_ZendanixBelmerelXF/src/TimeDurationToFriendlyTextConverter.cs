/*
 * Turns a pair of points in time, given as a tuple of two DateTimes or two DateTimeOffsets, into
 * short text for the length between them. Spans under three calendar years go to the shared
 * TimeSpanToFriendlyTextConverter, together with the same parameter. Longer spans are counted here
 * in whole years. The parameter is searched for "nonnegative", "noyear" and "brackets", which
 * control the sign, the year suffix and the wrapping.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using Zendanix.Belmerel.Shared;
    using Xamarin.Forms;

    /// <summary>
    /// Time duration to friendly text converter.
    /// </summary>
    public class TimeDurationToFriendlyTextConverter : IValueConverter
    {

        /// <summary>
        /// The shared instance is created on first use; the lock makes concurrent first calls
        /// receive the same object.
        /// </summary>
        public static TimeDurationToFriendlyTextConverter DefaultInstance
        {
            get
            {
                lock (_defaultInstance_lock)
                {
                    if (_defaultInstance == null)
                    {
                        _defaultInstance = new TimeDurationToFriendlyTextConverter();
                    }

                    return _defaultInstance;
                }
            }
        }

        private static TimeDurationToFriendlyTextConverter _defaultInstance;
        private static object _defaultInstance_lock = new object();

        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            string output;
            string s = string.Empty;
            if (parameter != null)
            {
                s = parameter.ToString();
            }

            DateTimeOffset start, end;
            if (value is ValueTuple<DateTime, DateTime>)
            {
                (DateTime, DateTime) input = ((DateTime, DateTime))value;
                // The implicit conversion takes each offset from the DateTime's Kind, so a tuple
                // that mixes a UTC value with a local one shifts the span by the zone difference.
                start = (DateTimeOffset)input.Item1;
                end = (DateTimeOffset)input.Item2;
            }
            else if (value is ValueTuple<DateTimeOffset, DateTimeOffset>)
            {
                (DateTimeOffset, DateTimeOffset) input = ((DateTimeOffset, DateTimeOffset))value;
                start = input.Item1;
                end = input.Item2;
            }
            else
            {
                // Any other value gives an empty string, without brackets even when they are
                // requested.
                return string.Empty;
            }

            // The ends are swapped so that the arithmetic below sees a non-negative span; the sign
            // is restored later as a leading "-".
            bool negative = start > end;
            if (negative)
            {
                var tmp = start;
                start = end;
                end = tmp;
            }

            if (negative && s.Contains("nonnegative"))
            {
                output = "-";
            }
            else
            {
                int years = end.Year - start.Year;
                // Under one hour the text is the "now" translation, with no minus sign even for a
                // reversed pair.
                if (end - start < new TimeSpan(1, 0, 0))
                {
                    output = string.Format("{0}", BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterNow", "now"));
                }
                else if (years < 3)
                {
                    // Here years is the difference of the year numbers, not elapsed time. A pair
                    // 2.5 years apart that crosses three year boundaries therefore skips this
                    // branch and is counted below as 2.
                    output = TimeSpanToFriendlyTextConverter.DefaultInstance.Convert(end - start, targetType, parameter, ci)?.ToString();
                    if (negative)
                    {
                        output = "-" + output;
                    }
                }
                else
                {
                    // The count is calendar years, less one if the anniversary has not been
                    // reached. For example, 2020-06-01 to 2023-05-01 gives years = 3, the
                    // anniversary falls after the end, and the result is 2. An anniversary on the
                    // end itself counts as reached.
                    start = start.AddYears(years);
                    var timespan = end - start;

                    output = string.Format("{0}", (timespan.TotalMinutes >= 0 ? years : years - 1));
                    if (!s.Contains("noyear"))
                    {
                        output += BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterYears", "y");
                    }

                    if (negative)
                    {
                        output = "-" + output;
                    }
                }
            }

            // Brackets wrap every result that gets this far, including "now" and the lone "-".
            if (s.Contains("brackets"))
            {
                output = "(" + output + ")";
            }

            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
