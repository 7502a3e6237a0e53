/*
 * Maps ISO currency codes to the text symbols each may be written with, held in one static
 * dictionary that is built when the class is first used.
 */
using System.Collections.Generic;

namespace GardaNia.Constants
{
    /// <summary>
    /// Number format constants: the symbols each currency (ISO code) is written with.
    /// </summary>
    public static class NumberFormat
    {
        /// <summary>
        /// A symbol can belong to several codes: "$" is listed under USD, CAD, AUD and HKD, and "¥"
        /// under JPY and CNY. A reverse lookup from symbol to currency can therefore match more
        /// than one entry. The field is readonly, but the dictionary and its lists can still be
        /// changed.
        /// </summary>
        public static readonly Dictionary<string, List<string>> CurrencyToSymbolMap = new Dictionary<string, List<string>>
        {
            { "USD", new List<string> { "$", "US$" } },
            { "CAD", new List<string> { "C$", "CA$", "$" } },
            { "AUD", new List<string> { "A$", "AU$", "$" } },
            { "HKD", new List<string> { "HK$", "$" } },
            { "EUR", new List<string> { "€" } },
            { "GBP", new List<string> { "£" } },
            { "JPY", new List<string> { "¥" } },
            { "CNY", new List<string> { "¥", "CN¥", "RMB" } },
            { "CHF", new List<string> { "CHF" } },
            { "INR", new List<string> { "₹", "Rs" } },
            { "KRW", new List<string> { "₩" } },
            { "BRL", new List<string> { "R$" } },
        };
    }
}
