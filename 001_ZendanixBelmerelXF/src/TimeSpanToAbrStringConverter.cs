/*
 * Renders a length of time as a compact abbreviation of at most two units, chosen by the size of
 * the span, from seconds up to years. A number is taken as a count of whole days, and a TimeSpan,
 * plain or nullable with a value, is used as is. Anything else gives an empty string. Months count
 * as 30 days and years as 365, and each unit suffix is looked up through GetStringTranslation by
 * key.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using System.Text;
    using Zendanix.Belmerel.Shared;
    using Xamarin.Forms;

    /// <summary>
    /// Time span to abr string converter.
    /// </summary>
    public class TimeSpanToAbrStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            TimeSpan timeSpan;
            if (value is int || value is double || value is long || value is decimal)
            {
                // Convert.ToInt32 rounds a double or decimal to the nearest integer, sending
                // halves to the even one. It throws OverflowException for values outside the int
                // range, such as a large long.
                timeSpan = new TimeSpan(System.Convert.ToInt32(value), 0, 0, 0);
            }
            else if (value is TimeSpan)
            {
                timeSpan = (TimeSpan)value;
            }
            else if (value is TimeSpan?)
            {
                if (!((TimeSpan?)value).HasValue)
                {
                    return string.Empty;
                }
                else
                {
                    timeSpan = ((TimeSpan?)value).Value;
                }
            }
            else
            {
                return string.Empty;
            }

            // Negative spans also land here and show only their seconds component, so minus 90
            // seconds gives "-30s". A span of 500 ms gives "0s".
            if (timeSpan < new TimeSpan(0, 0, 1, 0))
            {
                return string.Format("{0}{1}", timeSpan.Seconds, BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterSeconds", "s"));
            }
            else if (timeSpan < new TimeSpan(0, 1, 0, 0))
            {
                // From one minute up to an hour only the minutes are written and the seconds are
                // dropped, so 5 min 30 s gives m = 5.
                int h = timeSpan.Hours;
                int m = timeSpan.Minutes;

                StringBuilder sb = new StringBuilder();
                if (h > 0)
                {
                    sb.Append(h);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterHours", "h"));
                }

                if (m > 0)
                {
                    sb.Append(m);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterMinutes", "m"));
                }

                return sb.ToString();
            }
            else if (timeSpan < new TimeSpan(7, 0, 0, 0))
            {
                // Under a week the result is days plus hours, with minutes dropped: 1 day 5 h 40
                // min gives d = 1 and h = 5, and 90 min gives h = 1 alone.
                int d = timeSpan.Days;
                int h = timeSpan.Hours;

                StringBuilder sb = new StringBuilder();
                if (d > 0)
                {
                    sb.Append(d);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterDays", "d"));
                }

                if (h > 0)
                {
                    sb.Append(h);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterHours", "h"));
                }

                return sb.ToString();
            }
            else if (timeSpan < new TimeSpan(30, 0, 0, 0))
            {
                // Under 30 days the result is weeks plus leftover days: 10 days gives w = 1 and d
                // = 3.
                int w = timeSpan.Days / 7;
                int d = timeSpan.Days % 7;

                StringBuilder sb = new StringBuilder();
                if (w > 0)
                {
                    sb.Append(w);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterWeeks", "w"));
                }

                if (d > 0)
                {
                    sb.Append(d);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterDays", "d"));
                }

                return sb.ToString();
            }
            else if (timeSpan < new TimeSpan(365, 0, 0, 0))
            {
                // Under a year the result is 30-day months plus leftover weeks. For example, 100
                // days gives m = 3 and w = (100 % 30) / 7 = 1, and 120 days gives 4 months alone.
                int m = (timeSpan.Days / 30);
                int w = (timeSpan.Days % 30) / 7;

                StringBuilder sb = new StringBuilder();
                if (m > 0)
                {
                    sb.Append(m);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterMonths", "m"));
                }

                if (w > 0)
                {
                    sb.Append(w);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterWeeks", "w"));
                }

                return sb.ToString();
            }
            else if (timeSpan < new TimeSpan(5 * 365, 0, 0, 0))
            {
                // Under five 365-day years the result is years plus leftover months: 400 days
                // gives y = 1 and m = 35 / 30 = 1.
                int y = (timeSpan.Days / 365);
                int m = (timeSpan.Days % 365) / 30;

                StringBuilder sb = new StringBuilder();
                if (y > 0)
                {
                    sb.Append(y);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterYears", "y"));
                }

                if (m > 0)
                {
                    sb.Append(m);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterMonths", "m"));
                }

                return sb.ToString();
            }
            else
            {
                // From five years up only whole 365-day years are shown, truncated, so 2000 days
                // gives 5.
                return string.Format("{0}{1}", timeSpan.Days / 365, BelmerelApplicationBase.Current.GetStringTranslation("TimeSpanConverterYears", "y"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
