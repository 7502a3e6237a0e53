using System.Collections.Generic;

namespace FunctionsMapper.Services
{
    /// <summary>
    /// The sets use the default string comparer, so membership is exact and case-sensitive.
    /// </summary>
    static class FunctionsMapperConstants
    {
        /// <summary>
        /// Library-wide names preferred for a function when a custom row maps to several model rows: the headline rows.
        /// </summary>
        public static readonly HashSet<string> LibraryWideNamesStartWithToPreferInFunctionConstruction = new HashSet<string>
        {
            "MO_RIS_REV",
            "MO_RIS_NI_GAAP_Basic",
            "MO_RIS_NI_GAAP_Diluted",
            "MO_RIS_EPS_WAB",
            "MO_RIS_EPS_WAD",
            "MO_RIS_ShareCount_WAB",
            "MO_RIS_ShareCount_WAD",
        };

        /// <summary>
        /// Library-wide names never used in a function (the company-specific name is used instead): the section headers.
        /// </summary>
        public static readonly HashSet<string> LibraryWideNamesToAvoidInFunctionConstruction = new HashSet<string>
        {
            "MO_Section_BalanceSheet",
            "MO_Section_IncomeStatement",
            "MO_Section_CashFlowStatement",
            "MO_Section_CumulativeCashFlowStatement",
        };
    }
}
