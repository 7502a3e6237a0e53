using System.Collections.Generic;

namespace FunctionsMapper.Constants
{
    /// <summary>
    /// Bloomberg exchange codes by the country code of a Lanvora ticker (e.g. RY_CN is RY CN).
    /// </summary>
    public static class TickerCodes
    {
        /// <summary>
        /// Each code maps to itself, so the lookup only filters out unlisted codes.
        /// </summary>
        private static readonly Dictionary<string, string> CodesDictionary = new Dictionary<string, string>
        {
            { "US", "US" }, { "CN", "CN" }, { "LN", "LN" }, { "GR", "GR" }, { "FP", "FP" }, { "NA", "NA" }, { "SW", "SW" },
            { "IM", "IM" }, { "SM", "SM" }, { "JP", "JP" }, { "HK", "HK" }, { "AU", "AU" }, { "SS", "SS" }, { "DC", "DC" },
            { "NO", "NO" }, { "FH", "FH" }, { "BB", "BB" }, { "ID", "ID" }, { "AV", "AV" }, { "KS", "KS" }, { "IN", "IN" },
        };

        public static string GetCodesDictionaryValueByKey(string key)
        {
            // Case-insensitive: "cn" finds "CN". A null or unlisted key gives null, not an
            // exception.
            return key != null && CodesDictionary.TryGetValue(key.ToUpperInvariant(), out var code) ? code : null;
        }
    }
}
