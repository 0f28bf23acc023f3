/*
 * Checks the XAML markup extensions that pick a value by device form, by platform or by
 * translation key, and the regional helper's number and date formatting under a chosen culture.
 * The theory loads one XAML fragment under three platform and idiom pairs and joins the label
 * texts with spaces into one string. The fact makes a writable copy of the invariant culture with
 * a euro symbol, sets it as current, and formats values through the started app's helper.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xamarin.Forms.Xaml;
using Xunit;
using Zendanix.Belmerel.XF;

namespace ZendanixBelmerel.Tests
{
    public class ExtensionTests
    {
        /// <summary>
        /// Five labels. The first three expand by device form or platform and fall back to Default,
        /// or in the element form to the element's content. The last two expand by translation key
        /// with a DefaultResult.
        /// </summary>
        const string Xaml = @"<StackLayout xmlns=""http://xamarin.com/schemas/2014/forms""
    xmlns:b=""clr-namespace:Zendanix.Belmerel.XF;assembly=Zendanix.Belmerel.XF"">
  <Label Text=""{b:DeviceForm Phone=phone, Tablet=tablet, Default=other}"" />
  <Label Text=""{b:DevicePlatform iOS=ios, Default=other}"" />
  <Label><Label.Text><b:DevicePlatform UWP=""uwp"">other</b:DevicePlatform></Label.Text></Label>
  <Label Text=""{b:Translate Greeting, DefaultResult=Hi}"" />
  <Label Text=""{b:Translate Farewell, DefaultResult=Bye}"" />
</StackLayout>";

        [Theory]
        [InlineData("Android", TargetIdiom.Tablet, "tablet other other")]
        [InlineData("iOS", TargetIdiom.Phone, "phone ios other")]
        [InlineData("UWP", TargetIdiom.Desktop, "other other uwp")]
        public void XamlExtensionsPickTheValueForTheDeviceOrTheTranslation(string platform, TargetIdiom idiom, string expected)
        {
            // GermanApp starts before the XAML loads, because the expected text has the Greeting
            // key translated; Farewell comes out as its DefaultResult.
            GermanApp.Start();
            FormsPlatform.Init(platform, idiom);

            var texts = new StackLayout().LoadFromXaml(Xaml).Children.Cast<Label>().Select(l => l.Text).ToList();

            Assert.Equal(expected + " Hallo Bye", string.Join(" ", texts));
            // With no key set, ProvideValue gives null rather than the DefaultResult, even when
            // the service provider is null.
            Assert.Null(new TranslateExtension { DefaultResult = "Hi" }.ProvideValue(null));
        }

        [Fact]
        public void RegionalHelperFormatsNumbersAndDatesOfTheCurrentCulture()
        {
            // The clone is writable, unlike InvariantCulture itself, so its currency symbol can be
            // changed; the using disposes the scope when the test ends.
            var euro = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            euro.NumberFormat.CurrencySymbol = "€";
            using var culture = new CultureScope(euro);
            var helper = TestApp.Start().RegionalHelper;
            // Noon local time, written with an offset that can put it on another day.
            var noon = new DateTimeOffset(new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Local)).ToOffset(TimeSpan.FromHours(-11));

            // With the four-argument overload, true gives the symbol and grouping, and false gives
            // neither. The three-flag overload with true then false keeps grouping but drops the
            // symbol. The integer is the number of decimals, and the last string is returned for
            // values that are not numbers, such as the string "12" or null.
            Assert.Equal("€1,234.50", helper.FormatNumber(1234.5, true, 2, "-"));
            Assert.Equal("1,234.50", helper.FormatNumber(1234.5, true, false, 2, "-"));
            Assert.Equal("1234.5", helper.FormatNumber(1234.5m, false, 1, "-"));
            Assert.Equal("7", helper.FormatNumber(7L, false, false, 0, "-"));
            Assert.Equal("-", helper.FormatNumber("12", false, 0, "-"));
            Assert.Equal("-", helper.FormatNumber(null, true, 2, "-"));
            Assert.Equal("03/05/2024", helper.FormatShortDate(new DateTime(2024, 3, 5)));
            // The offset value still prints the local calendar day, so formatting goes by the
            // local time of that instant and not by the offset's own date.
            Assert.Equal("03/05/2024", helper.FormatShortDate(noon));
            // A value that is not a date gives an empty string, and for null the second argument
            // is the result.
            Assert.Equal("", helper.FormatShortDate("x"));
            Assert.Equal("-", helper.FormatShortDate(null, "-"));
            // The default currency name is the current culture's currency symbol.
            Assert.Equal("€", helper.GetDefaultCurrencyName());
        }
    }
}
