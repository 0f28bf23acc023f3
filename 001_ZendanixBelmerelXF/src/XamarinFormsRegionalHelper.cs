using System;
using System.Globalization;
using Zendanix.Belmerel.Shared;

namespace Zendanix.Belmerel.XF
{

    /// <summary>
    /// Regional helper functions, when using Xamarin.Forms.
    /// </summary>
    public class XamarinFormsRegionalHelper : RegionalHelper
    {
        internal XamarinFormsRegionalHelper()
        {
        }

        /// <inheritdoc/>
        public override string FormatNumber(object value, bool currency, int decimalplaces, string defaulttext)
        {
            // Currency output always includes the symbol through this overload.
            return FormatNumber(value , currency  ,  /*currencysymbol*/ true ,decimalplaces,defaulttext);
        }

        /// <inheritdoc/>
        public override string FormatNumber(object value, bool currency, bool currencysymbol, int decimalplaces, string defaulttext)
        {
            if (value == null) {
				return defaulttext;
			}

			string format;
			// Only these five boxed numeric types are formatted; anything else, such as a short or
			// a numeric string, gets the default text.
			if (value is int || value is decimal || value is float || value is double || value is long) {
				if (currency) {
                    // Doubled braces escape to literal braces, so 2 decimal places yields the
                    // format "{0:C2}" and 1234.5 prints as $1,234.50 in an en-US culture; without
                    // the symbol the format is "{0:N2}" and it prints as 1,234.50.
                    format = string.Format(currencysymbol ? "{{0:C{0}}}" : "{{0:N{0}}}", decimalplaces);
				} else {
                    format = string.Format("{{0:F{0}}}", decimalplaces);
				}
				return string.Format(format, value);
			}
			return defaulttext;
        }

        /// <inheritdoc/>
        public override string FormatShortDate(object value,string defaulttext="") 
        {
            if (value == null) {
                return defaulttext;
            }

            if (value is DateTime) {
                DateTime date = (DateTime)value;
                return string.Format("{0:d}", date);
            }

            if (value is DateTimeOffset) {
                DateTimeOffset dto = (DateTimeOffset)value;

                // Converted to local time first, so an offset value shows the date as seen on this
                // device, which can differ by a day from the stored date.
                dto = dto.ToLocalTime();
                DateTime date = dto.DateTime;

                return string.Format("{0:d}", date);
            }
			return defaulttext;

		}

        /// <inheritdoc/>
        public override string GetDefaultCurrencyName()
        {
			// Returns the symbol, not a name, taken from the UI culture rather than the formatting
			// culture.
			return System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencySymbol;
		}
    }
}
