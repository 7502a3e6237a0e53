/*
 * Supplies the synonym table that ReplaceSynonymWords walks to rewrite description phrases into
 * one canonical form before two descriptions are compared. Each inner list is one group, whose
 * first entry replaces any other entry of that group found as a whole, space-bounded phrase.
 * Groups are applied in list order, so a later group sees text already rewritten by an earlier
 * one. Entries are lowercase because matching is case-sensitive and is done on lowercased text.
 */
using System.Collections.Generic;

namespace SourceFileManagement.Helpers
{
    /// <summary>
    /// Static holder with no behaviour of its own; its only member is the table below.
    /// </summary>
    public static class DescriptionSynonyms
    {
        /// <summary>
        /// Some phrases sit in more than one group, so position decides the final form. For
        /// example, "general and administrative" is the first entry of its own group and is left
        /// alone there. It is also the last entry of the later SG&amp;A group, where it is
        /// rewritten to "selling, general and administrative". Likewise "foreign currency" becomes
        /// "fx" in the second fx group. Entries holding characters that a caller removes or splits
        /// on before this step, such as commas or slashes, cannot be found in that caller's text.
        /// Adding, removing or reordering groups changes results for every caller.
        /// </summary>
        public static List<List<string>> DescriptionsSynonymList = new List<List<string>>
        {
            new List<string>
            {
                "divestitures", "dispositions of businesses", "dispositions of business", "business dispositions",
                "disposal of discontinued operations", "sales of investments and business", "sale of business", "facilities exit charges",
                "exit charges"
            },
            new List<string>{"acquisitions", "investments in businesses", "investments in business"},
            new List<string>{"capital expenditure", "capex"},
            new List<string>
            {
                "property plant and equipment", "ppe", "pe", "p/e", "property and equipment", "pp&e", "fixed assets",
                "plant property and equipment", "tangible assets", "long-term assets", "long term assets", "capital assets"
            },
            new List<string>{"depreciation", "depreciation of property plant and equipment", "depreciation expense"},
            new List<string> {"depreciation and amortization", "d&a", "depreciation and amortisation"},
            new List<string> {"amortization", "amortisation"},
            new List<string> {"marketable", "available-for-sale", "available for sale"},
            new List<string>
            {
                "investments", "marketable securities", "marketable security", "investment",
                "purchases of investments", "proceeds from sales of investments", "sales of investments"
            },
            new List<string>{"proceeds from", "effect on cash"},
            new List<string>{ "constant currency", "ex-fx", "ex/fx", "ex f/x" },
            new List<string>{"effect of", "effects of" },
            new List<string>{ "exchange rates", "foreign exchange rates", "exchange rate", "foreign currency exchange rates"},
            new List<string>{ "effect of foreign exchange", "effect of exchange rates changes", "effect of exchange rates",
                "effect of foreign exchange differences", "exchange difference", "translation differences", "foreign currency translation", "fx translation"},
            new List<string>{ "cash equivalents", "cash equivalent" },
            new List<string>
            {
                "cash", "cash and cash equivalents and restricted cash", "cash cash equivalents and restricted cash",
                "cash and cash equivalents including restricted cash", "cash and cash equivalents",
                "cash or cash equivalents", "cash denominated in foreign currencies", "cash balances"
            },
            new List<string>
            {
                "fx", "effect of foreign exchange on cash", "effect of foreign exchange in cash",
                "effect of foreign exchange", "change in cash due to changes in exchange rates"
            },
            new List<string>{"fx", "foreign currency"},
            new List<string>{ "revenue", "sales" , "sale", "revs"},
            new List<string>{ "cost", "costs", "expense", "expenses" },
            new List<string>{ "cost of goods sold", "cogs", "cost of merchandise sold", "cost of sales", "cost of revenue" },
            new List<string>{ "sales and marketing", "s&m" },
            new List<string>{ "general and administrative", "g&a", "ga", "general & administrative", "general administrative", "administrative general" },
            new List<string>{ "selling, general and administrative", "sga", "sg&a", "selling, general and administrative cost", "general and administrative cost", "general and administrative" },
            new List<string>{ "research and development", "rd", "r&d", "development research", "product development" },
            new List<string>{ "retained earnings", "accumulated deficit" },
            new List<string>{ "joint venture", "jv" },
            new List<string>{ "discontinued", "disc", "disc." },
            new List<string>{ "operations", "ops", "ops." },
            new List<string>{ "adjusted", "adj", "adj." },
            new List<string>{ "free cash flow", "fcf" },
            new List<string>{ "non-controlling interest", "nci", "non controlling interest"},
            new List<string>{"income", "profit", "loss", "benefit"},
            new List<string>{"restricted cash", "cash included in assets held for sale"},
            new List<string>{ "stock based compensation", "sbc", "share based compensation",
                "stock-based compensation", "share-based compensation"},
            new List<string>{"diluted", "wad", "weighted average diluted"},
            new List<string>{"basic", "wab", "weighted average basic"},
            new List<string>{"growth", "change", "y/y", "q/q", "h/h", "yoy"},
            new List<string>{"company", "franchaise"},
            new List<string> {"professional", "prof"},
            new List<string> {"same store sales growth", "sssg"},
            new List<string> {"like for like", "lkl"},
            new List<string> {"worldwide", "ww", "world wide", "world-wide"},
            new List<string> {"north america", "na"},
            new List<string> {"united states", "us", "america", "usa", "american"},
            new List<string> {"asia pacific", "apac", "asia-pacific"},
            new List<string> {"ounce", "oz"},
            new List<string> {"gram/tone", "g/t"},
            new List<string> {"hh&s", "health hygiene & specialties"},
            new List<string> {"em", "engineered materials"}
        };
    }
}
