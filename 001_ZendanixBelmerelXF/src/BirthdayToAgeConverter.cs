/*
 * Turns a birth date into display text: a whole number of years, or, when the calendar years
 * differ by less than three, the span text from TimeSpanToFriendlyTextConverter. The value can be
 * one DateTimeOffset or DateTime compared with the current time, or a pair holding the birth date
 * and a reference date; any other value gives an empty string.
 */
using System;
using Xamarin.Forms;
using Zendanix.Belmerel.Shared;
using System.Globalization;

namespace Zendanix.Belmerel.XF
{
    public class BirthdayToAgeConverter : IValueConverter
    {
        private static BirthdayToAgeConverter _defaultInstance = null;
        private static object _defaultInstance_lock = new object();
        /// <summary>
        /// Created on first read under a lock, so threads that read it at the same moment share one
        /// instance.
        /// </summary>
        public static BirthdayToAgeConverter DefaultInstance
        {
            get
            {
                lock (_defaultInstance_lock)
                {
                    if (_defaultInstance == null)
                    {
                        _defaultInstance = new BirthdayToAgeConverter();
                    }
                    return _defaultInstance;
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo ci)
        {
            String agestring = null;
            string addition = string.Empty;
            if (parameter != null)
            {
                addition = parameter.ToString();
            }
            DateTimeOffset birthday;
            DateTimeOffset currentdate;
            if (value is DateTimeOffset)
            {
                // Both dates are moved to UTC, so their Year fields are read in the same offset.
                birthday = ((DateTimeOffset)value).ToUniversalTime();
                currentdate = DateTimeOffset.Now.ToUniversalTime();
            }
            else if (value is DateTime)
            {
                birthday = (DateTimeOffset)(DateTime)value;
                currentdate = (DateTimeOffset)DateTime.Now;
            }
            else if (value is ValueTuple<DateTime, DateTime>)
            {
                // The first item is the birth date and the second is the date the age is measured
                // at.
                var tuple = ((DateTime, DateTime))value;
                birthday = (DateTimeOffset)tuple.Item1;
                currentdate = (DateTimeOffset)tuple.Item2;
            }
            else if (value is ValueTuple<DateTimeOffset, DateTimeOffset>)
            {
                var tuple = ((DateTimeOffset, DateTimeOffset))value;
                birthday = tuple.Item1;
                currentdate = tuple.Item2;
            }
            else
                return string.Empty;

            // This is only a difference of calendar years. For a birth date in December 2022 and a
            // reference date in January 2025 it is 3, so the year branch runs and shows 2.
            var calculatedage = currentdate.Year - birthday.Year;
            // This branch also takes negative differences, where the birth date is later than the
            // reference date.
            if (calculatedage < 3)
            {
                agestring = TimeSpanToFriendlyTextConverter.DefaultInstance.Convert(currentdate - birthday, targetType, parameter, ci)?.ToString();
            }
            else
            {
                // Moving the birthday forward to this year's anniversary shows whether it has been
                // reached. A year difference of 23 with the anniversary still ahead gives a
                // negative span and shows 22. A span of exactly zero counts as reached.
                birthday = birthday.AddYears(calculatedage);
                var difference = currentdate - birthday;
                agestring = string.Format("{0}", difference.TotalMinutes >= 0 ? calculatedage : calculatedage - 1);
            }

            // Case-sensitive substring checks run label first, so a parameter of "label brackets"
            // gives "(Age 5)" with the default text.
            if (addition.Contains("label"))
            {
                agestring = BelmerelApplicationBase.Current.GetStringTranslation("BelmerelAgeConverter_Age", "Age") + " " + agestring;
            }
            if (addition.Contains("brackets"))
            {
                agestring = "(" + agestring + ")";
            }

            return agestring;
        }

        /// <summary>
        /// One-way only: a converted value is never turned back into a date.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo ci)
        {
            return null;
        }
    }
}
