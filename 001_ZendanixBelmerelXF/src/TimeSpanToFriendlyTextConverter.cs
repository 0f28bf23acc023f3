/*
 * Describes a length of time as short relative text: "now" for anything under an hour, otherwise
 * one or two units picked by size, from minutes up to years. Only a TimeSpan, plain or nullable
 * with a value, is accepted; anything else gives an empty string, and a negative span gives "-".
 * The thresholds are checked in ascending order, so each branch can rely on the span being at
 * least the previous bound. TimeDurationToFriendlyTextConverter sends its shorter spans here
 * through the shared instance.
 */
namespace Zendanix.Belmerel.XF
{
    using System;
    using System.Globalization;
    using System.Text;
    using Zendanix.Belmerel.Shared;
    using Xamarin.Forms;

    /// <summary>
    /// Time span to friendly text converter.
    /// </summary>
    public class TimeSpanToFriendlyTextConverter : IValueConverter
    {

        /// <summary>
        /// Created lazily under a lock, so concurrent first callers share one instance.
        /// </summary>
        public static TimeSpanToFriendlyTextConverter DefaultInstance
        {
            get
            {
                lock (_defaultInstance_lock)
                {
                    if (_defaultInstance == null)
                    {
                        _defaultInstance = new TimeSpanToFriendlyTextConverter();
                    }

                    return _defaultInstance;
                }
            }
        }

        private static TimeSpanToFriendlyTextConverter _defaultInstance;
        private static object _defaultInstance_lock = new object();

        public object Convert(object value, Type targetType, object parameter, CultureInfo ci)
        {
            TimeSpan timeSpan;
            if (value is TimeSpan)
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

            if (timeSpan < new TimeSpan(0))
            {
                return string.Format("-");
            }
            else if (timeSpan < new TimeSpan(0, 1, 0, 0))
            {
                return string.Format("{0}", BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterNow", "now"));
            }
            else if (timeSpan < new TimeSpan(0, 3, 0, 0))
            {
                // From one hour to under three hours both parts are written and seconds are
                // dropped. For example, 2 h 5 min 50 s gives h = 2 and m = 5, and exactly 1 h
                // gives the hours part alone.
                int h = timeSpan.Hours;
                int m = timeSpan.Minutes;

                StringBuilder sb = new StringBuilder();
                if (h > 0)
                {
                    sb.Append(h);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterHours", "h"));
                }

                if (m > 0)
                {
                    sb.Append(m);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterMinutes", "m"));
                }

                return sb.ToString();
            }
            else if (timeSpan < new TimeSpan(1, 0, 0, 0))
            {
                // Whole hours are rounded half away from zero: 5 h 30 min gives 6, and 23 h 40 min
                // gives 24.
                return string.Format("{0}{1}", (int)Math.Round(timeSpan.TotalHours, MidpointRounding.AwayFromZero), BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterHours", "h"));
            }
            else if (timeSpan < new TimeSpan(14, 0, 0, 0))
            {
                // Days are rounded the same way, so 13 days 13 h gives 14.
                return string.Format("{0}{1}", (int)Math.Round(timeSpan.TotalDays, MidpointRounding.AwayFromZero), BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterDays", "d"));
            }
            else if (timeSpan < new TimeSpan(90, 0, 0, 0))
            {
                // Weeks are rounded: 20 days is 2.86 weeks and gives 3, and 87 days gives 12.
                return string.Format("{0}{1}", (int)Math.Round(timeSpan.TotalDays / 7, MidpointRounding.AwayFromZero), BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterWeeks", "w"));
            }
            else if (timeSpan < new TimeSpan(365, 0, 0, 0))
            {
                // Months are 30 days and leftover weeks are 7 days: 100 days gives m = 3 and w =
                // 1, and 120 days gives the months part alone.
                int m = (timeSpan.Days / 30);
                int w = (timeSpan.Days % 30) / 7;

                StringBuilder sb = new StringBuilder();
                if (m > 0)
                {
                    sb.Append(m);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterMonths", "m"));
                }

                if (w > 0)
                {
                    sb.Append(w);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterWeeks", "w"));
                }

                return sb.ToString();
            }
            else if (timeSpan < new TimeSpan(730, 0, 0, 0))
            {
                // Below 730 days the result is years plus leftover 30-day months: 700 days gives y
                // = 1 and m = 335 / 30 = 11.
                int y = (timeSpan.Days / 365);
                int m = (timeSpan.Days % 365) / 30;

                StringBuilder sb = new StringBuilder();
                if (y > 0)
                {
                    sb.Append(y);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterYears", "y"));
                }

                if (m > 0)
                {
                    sb.Append(m);
                    sb.Append(BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterMonths", "m"));
                }

                return sb.ToString();
            }
            else
            {
                // From 730 days the count is days / 365, rounded half away from zero, so 912 days
                // gives 2 and 913 gives 3. "noyear" anywhere in the parameter drops the suffix.
                if (parameter != null && parameter.ToString().Contains("noyear"))
                {
                    return string.Format("{0}", (int)Math.Round((double)timeSpan.Days / 365, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return string.Format("{0}{1}", (int)Math.Round((double)timeSpan.Days / 365, MidpointRounding.AwayFromZero), BelmerelApplicationBase.Current.GetStringTranslation("AgeConverterYears", "y"));
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo ci)
        {
            return null;
        }
    }
}
