/*
 * Runs the library's value converters on their own and inside Forms bindings, checking each
 * converted value against fixed expected text. TableResourceManager and GermanApp supply German
 * words for the unit letters, and CultureScope pins the thread culture so dates and numbers format
 * the same on any machine. Most tests call the To helper, which always asks for a string unless
 * another target type is given. The test order within a method matters only where GermanApp.Start
 * or TestApp.Start must run before converters or bindings that need the app.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.XF;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// An app's translations, kept in a table; names it lacks give null, so the default text is used.
    /// </summary>
    public class TableResourceManager : ResourceManager
    {
        /// <summary>
        /// Get-only, so the object initializer in GermanApp adds its entries to this dictionary
        /// instead of replacing it.
        /// </summary>
        public Dictionary<string, string> Table { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The culture is ignored; a missing name gives null, which the converters are expected to
        /// replace with their default text.
        /// </summary>
        public override string GetString(string name, CultureInfo culture) =>
            Table.TryGetValue(name, out var text) ? text : null;
    }

    /// <summary>
    /// An app with German translations for the converters' words (hours and minutes left untranslated).
    /// </summary>
    public class GermanApp : XamarinFormsApplicationBase
    {
        /// <summary>
        /// The hour and minute keys are absent, so the expected texts below still use "h" and "m",
        /// while days, weeks, months and years use the German letters.
        /// </summary>
        public override ResourceManager TranslationsResourceManager { get; } = new TableResourceManager
        {
            Table =
            {
                ["AgeConverterNow"] = "jetzt", ["AgeConverterYears"] = "J", ["AgeConverterMonths"] = "M",
                ["AgeConverterWeeks"] = "W", ["AgeConverterDays"] = "T", ["BelmerelAgeConverter_Age"] = "Alter",
                ["TimeSpanConverterYears"] = "J", ["TimeSpanConverterMonths"] = "M", ["TimeSpanConverterWeeks"] = "W",
                ["TimeSpanConverterDays"] = "T", ["Greeting"] = "Hallo",
            },
        };

        /// <summary>
        /// Initializes the stub Forms platform as an Android phone first, so the app is built with
        /// the platform already set.
        /// </summary>
        public static GermanApp Start()
        {
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            return new GermanApp();
        }
    }

    /// <summary>
    /// Sets the thread's formatting and UI culture until disposed.
    /// </summary>
    public sealed class CultureScope : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the cultures that were
        /// current before the scope replaced them.
        /// </summary>
        readonly CultureInfo _culture = CultureInfo.CurrentCulture, _uiCulture = CultureInfo.CurrentUICulture;

        public CultureScope(CultureInfo culture)
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }

        /// <summary>
        /// Restores both cultures; nested scopes must be disposed in reverse order, or an outer
        /// culture would come back too early.
        /// </summary>
        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            CultureInfo.CurrentUICulture = _uiCulture;
        }
    }

    public class ConverterTests
    {
        /// <summary>
        /// Binding source for the label and switch test; Hidden is written back through the two-way
        /// binding.
        /// </summary>
        public class Row
        {
            public TimeSpan Duration { get; set; }
            public string Name { get; set; }
            public bool Hidden { get; set; }
        }

        /// <summary>
        /// Target type defaults to string; converters are expected to give null for some other
        /// target types. The culture argument is fixed, so tests that depend on the thread culture
        /// also open a CultureScope.
        /// </summary>
        static object To(IValueConverter converter, object value, object parameter = null, Type target = null) =>
            converter.Convert(value, target ?? typeof(string), parameter, CultureInfo.InvariantCulture);

        [Fact]
        public void ConvertersWorkInTheBindingsOfALabelAndASwitch()
        {
            using var culture = new CultureScope(CultureInfo.InvariantCulture);
            TestApp.Start();
            // 2 h 5 min 3 s should show as "2:05:03" with no day part; the empty Name should make
            // the label hidden.
            var row = new Row { Duration = new TimeSpan(2, 5, 3), Name = "" };
            var label = new Label { BindingContext = row };
            var shown = new Switch { BindingContext = row };

            label.SetBinding(Label.TextProperty, "Duration", converter: new TimeSpanToStringConverter());
            label.SetBinding(VisualElement.IsVisibleProperty, "Name", converter: new VisibilityConverter());
            // Parameter "1" inverts: Hidden starts false, so the switch first reads true, and
            // setting it to false writes true back through ConvertBack.
            shown.SetBinding(Switch.IsToggledProperty, new Binding("Hidden", BindingMode.TwoWay, new BoolToVisibilityConverter(), "1"));
            // Read before the assignment below, which replaces the value that came from the
            // binding.
            bool toggledAtFirst = shown.IsToggled;
            shown.IsToggled = false;

            Assert.Equal("2:05:03", label.Text);
            Assert.False(label.IsVisible);
            Assert.True(toggledAtFirst);
            Assert.True(row.Hidden);
        }

        [Fact]
        public void BoolAndVisibilityConvertersGiveTrueForShown()
        {
            var visibility = new VisibilityConverter();
            // Truthy inputs: true, non-zero numbers, non-empty strings and any other object;
            // false, 0, "" and null give false.
            Assert.Equal(new object[] { true, false, true, false, true, false, true },
                new object[] { true, 0, 5L, "", "x", null, new object() }.Select(v => To(visibility, v)));
            // "Revert" inverts the result, so a non-empty string gives false.
            Assert.Equal(false, To(visibility, "x", "Revert"));

            var boolToVisibility = new BoolToVisibilityConverter();
            // Non-bool values count as false, so "x" gives false, and true with the "1"
            // parameter."
            Assert.Equal(new object[] { true, false, false, true },
                new[] { To(boolToVisibility, true), To(boolToVisibility, true, "1"), To(boolToVisibility, "x"), To(boolToVisibility, "x", "1") });
            // Round trip: ConvertBack with the same parameter restores each bool whether or not
            // the value was inverted.
            foreach (var b in new[] { true, false })
            {
                foreach (var p in new[] { null, "1" })
                {
                    Assert.Equal(b, boolToVisibility.ConvertBack(To(boolToVisibility, b, p), typeof(bool), p, null));
                }
            }
            Assert.Null(boolToVisibility.ConvertBack("x", typeof(bool), null, null));

            var negate = new BoolNegateConverter();
            Assert.Equal(false, To(negate, true));
            Assert.Equal(true, negate.ConvertBack(false, typeof(bool), null, null));
            // Non-bool input gives null instead of a negated value.
            Assert.Null(To(negate, "x"));
        }

        [Fact]
        public void TextAndListConvertersShapeTheirValue()
        {
            using var culture = new CultureScope(CultureInfo.InvariantCulture);
            var removeLinebreaks = new RemoveLinebreaksConverter();
            // "\r\n" counts as one break, not two, so each of the three breaks becomes one space.
            Assert.Equal("a b c d", To(removeLinebreaks, "a\r\nb\nc\rd"));
            // A non-string value is turned into its text.
            Assert.Equal("12", To(removeLinebreaks, 12));
            Assert.Null(To(removeLinebreaks, null));

            var nullConverter = new NullConverter();
            Assert.Equal("n/a", To(nullConverter, null, "n/a"));
            // Only null is replaced; an empty string is kept as it is.
            Assert.Equal("", To(nullConverter, "", "n/a"));

            var format = new FormatConverter();
            // With the invariant culture "N2" rounds to two decimals; a non-string format, a null
            // value or a non-string target each give null.
            Assert.Equal("3.14", To(format, 3.14159, "N2"));
            Assert.Null(To(format, 3.14159, 2));
            Assert.Null(To(format, null, "N2"));
            Assert.Null(To(format, 3.14159, "N2", typeof(int)));

            var firstX = new FirstXConverter();
            // Yields 1, 3, 5, 7, 9.
            var odd = Enumerable.Range(1, 9).Where(i => i % 2 == 1);
            // "2" takes the first two items as a List<object>; a non-numeric count gives an empty
            // list, and a non-sequence gives null.
            Assert.Equal(new object[] { 1, 3 }, (List<object>)To(firstX, odd, "2"));
            Assert.Empty((List<object>)To(firstX, odd, "x"));
            Assert.Null(To(firstX, 5, "2"));

            var xth = new XthConverter();
            // The index is zero-based ("1" gives 3), an index past the end gives the last item
            // (9), and an empty sequence or a non-sequence gives null.
            Assert.Equal(3, To(xth, odd, "1"));
            Assert.Equal(9, To(xth, odd, "9"));
            Assert.Null(To(xth, new int[0], "0"));
            Assert.Null(To(xth, 5, "0"));
        }

        [Fact]
        public void DateAndTimeConvertersFormatInTheCurrentCulture()
        {
            using var culture = new CultureScope(CultureInfo.InvariantCulture);
            var date = new DateTime(2024, 3, 5, 14, 30, 0);
            // The same instant as date, written with an offset that is not the local one.
            var elsewhere = new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Local)).ToOffset(TimeSpan.FromHours(14));
            var withOffset = new DateTimeOffset(2024, 3, 5, 23, 45, 0, TimeSpan.FromHours(2));

            var dateTime = new DateTimeStringConverter();
            // Invariant general format: month, day, year, then a 24-hour time.
            Assert.Equal("03/05/2024 14:30:00", To(dateTime, date));
            Assert.Equal("03/05/2024 14:30:00", To(dateTime, elsewhere));
            // A null or non-date value gives the parameter; any target other than string gives
            // null.
            Assert.Equal("-", To(dateTime, null, "-"));
            Assert.Equal("-", To(dateTime, 5, "-"));
            Assert.Null(To(dateTime, date, null, typeof(object)));

            var shortDate = new ShortDateStringConverter();
            Assert.Equal("03/05/2024", To(shortDate, date));
            Assert.Equal("03/05/2024", To(shortDate, elsewhere));
            Assert.Equal("-", To(shortDate, "x", "-"));

            var shortTime = new ShortTimeStringConverter();
            Assert.Equal("14:30", To(shortTime, date));
            // A nullable offset boxes as a plain DateTimeOffset, so it formats like the other
            // inputs.
            Assert.Equal("14:30", To(shortTime, (DateTimeOffset?)elsewhere));
            Assert.Equal("-", To(shortTime, null, "-"));

            var spanShort = new TimeSpanToShortStringConverter();
            // Days are dropped: 1 day 14:30 shows only "14:30"; without a parameter a non-span
            // gives "".
            Assert.Equal("14:30", To(spanShort, new TimeSpan(1, 14, 30, 0)));
            Assert.Equal("-", To(spanShort, null, "-"));
            Assert.Equal("", To(spanShort, "x"));

            var span = new TimeSpanToStringConverter();
            // Days, then unpadded hours, then minutes and seconds with two digits each.
            Assert.Equal("1:2:05:03", To(span, new TimeSpan(1, 2, 5, 3)));
            Assert.Equal("-", To(span, "x", "-"));
            Assert.Null(To(span, TimeSpan.Zero, null, typeof(int)));

            var picker = new DateTimeOffsetPickerConverter();
            // The offset becomes a local DateTime for the picker; DateTimeOffset equality compares
            // instants, so the round trip holds even if the offset differs.
            var shown = (DateTime)To(picker, withOffset, null, typeof(DateTime));
            Assert.Equal(DateTimeKind.Local, shown.Kind);
            Assert.Equal(withOffset, picker.ConvertBack(shown, typeof(DateTimeOffset), null, null));
            Assert.Null(To(picker, withOffset));
            Assert.Null(To(picker, "x", null, typeof(DateTime)));
            Assert.Null(picker.ConvertBack("x", typeof(DateTimeOffset), null, null));
        }

        [Fact]
        public void SpanAndAgeConvertersGiveTranslatedText()
        {
            GermanApp.Start();
            var abr = new TimeSpanToAbrStringConverter();
            // An int counts as days: 16 gives 2 weeks and 2 days. Seconds are dropped once minutes
            // appear (5 min 30 s gives "5m"), and each expected text has at most two units.
            Assert.Equal(new object[] { "30s", "5m", "2T3h", "2W2T", "3M1W", "2J2M", "5J", "" },
                new object[] { new TimeSpan(0, 0, 30), new TimeSpan(0, 5, 30), new TimeSpan(2, 3, 0, 0), 16, 100, 800, 2000, "x" }.Select(v => To(abr, v)));

            var friendly = new TimeSpanToFriendlyTextConverter();
            // Negative gives "-", 30 minutes counts as now, 5.5 hours rounds to "6h" and 60 days
            // to "9W" (60 / 7 ≈ 8.6).
            Assert.Equal(new object[] { "-", "jetzt", "2h15m", "6h", "3T", "9W", "6M2W", "1J4M", "2J", "" },
                new object[] { TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(30), new TimeSpan(2, 15, 0), TimeSpan.FromHours(5.5), TimeSpan.FromDays(3),
                    TimeSpan.FromDays(60), TimeSpan.FromDays(200), TimeSpan.FromDays(500), TimeSpan.FromDays(900), "x" }.Select(v => To(friendly, v)));
            // "noyear" drops the year unit letter, leaving just the number.
            Assert.Equal("2", To(friendly, TimeSpan.FromDays(900), "noyear"));

            var duration = new TimeDurationToFriendlyTextConverter();
            var start = new DateTime(2020, 6, 1);
            var end = new DateTime(2023, 5, 1);
            // A tuple of start and end just under three years apart gives whole years, rounded
            // down to 2.
            Assert.Equal("2J", To(duration, (start, end)));
            Assert.Equal("-2J", To(duration, (end, start)));
            // Parameters combine by comma: "nonnegative" turns a negative span into "-",
            // "brackets" wraps the result.
            Assert.Equal("-", To(duration, (end, start), "nonnegative"));
            Assert.Equal("(2)", To(duration, (start, end), "noyear,brackets"));
            Assert.Equal("5J", To(duration, (new DateTime(2019, 3, 10), new DateTime(2024, 3, 10))));
            var from = new DateTimeOffset(end, TimeSpan.Zero);
            Assert.Equal("6M2W", To(duration, (from, from.AddDays(200))));
            // An end twenty minutes before the start still counts as now rather than as a negative
            // span.
            Assert.Equal("jetzt", To(duration, (end, end.AddMinutes(-20))));
            Assert.Equal("", To(duration, end));

            var age = new BirthdayToAgeConverter();
            // The 40th birthday is still a day away, so the age is 39; a bare birthday shows the
            // number without a unit letter.
            Assert.Equal("39", To(age, DateTime.Today.AddDays(1).AddYears(-40)));
            Assert.Equal("(Alter 40)", To(age, DateTimeOffset.Now.AddDays(-1).AddYears(-40), "label,brackets"));
            Assert.Equal("6M2W", To(age, (end, end.AddDays(200))));
            // A tuple spanning exactly 35 years also gives the bare number, unlike the duration
            // converter, which adds "J".
            Assert.Equal("35", To(age, (new DateTime(1990, 8, 20), new DateTime(2025, 8, 20))));
            Assert.Equal("", To(age, "x"));
        }
    }
}
