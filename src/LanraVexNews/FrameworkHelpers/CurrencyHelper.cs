/*
 * Builds a composite format pattern that puts a currency symbol around a "{0}" placeholder for a
 * given culture. The symbol comes from a fixed table keyed by the ISO currency code of the
 * culture's region. The side it goes on depends on whether that culture formats a currency amount
 * with a leading digit.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public static class CurrencyHelper
    {
        public static string PrefixPattern(CultureInfo culture)
        {
            var currencyDictionary = new Dictionary<string, string>
            {
                {"ALL", ""},
                {"ARS", "$"},
                {"AWG", "ƒ"},
                {"AUD", "$"},
                {"BSD", "$"},
                {"BBD", "$"},
                {"BGN", "лв"},
                {"BND", "$"},
                {"CAD", "$"},
                {"CNY", "¥"},
                {"CRC", "₡"},
                {"CUP", "₱"},
                {"XCD", "$"},
                {"EGP", "£"},
                {"EUR", "€"},
                {"FJD", "$"},
                {"GHC", "¢"},
                {"GYD", "$"},
                {"INR", "रु"},
                {"LRD", "$"},
                {"MXN", "$"},
                {"MNT", "₮"},
                {"NPR", "₨"},
                {"NZD", "$"},
                {"NGN", "₦"}
            };

            var symbol = String.Empty;

            // RegionInfo throws for neutral cultures; the symbol then stays empty. An
            // unlisted currency also sets it to null, which concatenates as empty.
            try
            {
                currencyDictionary.TryGetValue((new RegionInfo(culture.Name).ISOCurrencySymbol), out symbol);
            }
            catch
            {
            }
            // The culture formats zero as currency to show whether the amount comes first: if the
            // first character is a digit, EUR gives "{0} €", otherwise a leading symbol gives "€
            // {0}".
            var firstChar = string.Format(culture, "{0:C}", 0).ToCharArray(0, 1);
            return Char.IsNumber(firstChar[0]) ? "{0} " + symbol : symbol + " {0}";
        }
    }
}
