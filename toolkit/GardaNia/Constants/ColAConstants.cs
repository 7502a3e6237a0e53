/*
 * Collects the exact label texts found in the model's cash flow areas and on the summary page,
 * grouped by the area in which each label appears. All members are compile-time string constants,
 * so they can serve as switch case labels and their text is built into each caller. Several texts
 * repeat across groups with the same value, and some near-duplicates differ only in wording or
 * capitalization. A label should therefore be taken from the group for the area being searched,
 * and copied exactly rather than rebuilt from another.
 */
namespace GardaNia.Constants
{
    public static class ColADescriptions
    {
        public static class Model
        {
            public static class CashFlowStatement
            {
                // section headers
                public const string CfoSubsection = "CFO";
                /// <summary>
                /// The section header texts are bare abbreviations, while the totals below add a
                /// Net prefix, so CFO and Net CFO never compare equal.
                /// </summary>
                public const string CfiSubsection = "CFI";
                public const string CffSubsection = "CFF";

                // subsections
                public const string CfoBeforeWc = "CFO before WC";
                /// <summary>
                /// CfoBeforeWc2 differs from CfoBeforeWc only in the capital B of Before; a
                /// case-sensitive comparison needs both spellings to find the row.
                /// </summary>
                public const string CfoBeforeWc2 = "CFO Before WC";
                public const string Cfo = "Net CFO";
                public const string Cfi = "Net CFI";
                public const string Cff = "Net CFF";
                public const string Fx = "FX";
                public const string NetChangeInCashBalance = "Net Change in Cash Balance";
                public const string BeginningCashBalance = "Beginning Cash Balance";
                public const string EndCashBalance = "Ending Cash Balance";
            }

            public static class CashFlowSummary
            {
                // individual rows
                public const string CfoBeforeWc = "Operating Cash Flow before WC";
                /// <summary>
                /// The model summary spells out Change in Working Capital, while
                /// SummaryPage.CashFlowAnalysis uses the shorter Change in WC.
                /// </summary>
                public const string ChangeInWc = "Change in Working Capital";
                public const string Cfo = "Operating Cash Flow after WC";
                public const string CashFlowPerShare = "Cash Flow Per Diluted Share";
                public const string Capex = "Capex";
                public const string Acquisitions = "Acquisitions";
                /// <summary>
                /// The value is the singular Divestiture, although the member name is plural.
                /// </summary>
                public const string Divestitures = "Divestiture";
                public const string Dividends = "Dividend Paid";
                public const string DividendsPerShare = "Dividend Per Share";
                public const string NetDebtIssuance = "Net Debt Issuance (Repayment)";
                public const string NetShareIssuance = "Net Share Issuance (Buybacks)";
                public const string NetSharePrice = "Estimated Share Price for Issuance/Buybacks";

                /// <summary>
                /// The eight FCF labels combine an optional (including WC) marker with a list of
                /// Pre and Post stages, and their punctuation differs: the plain form reads Post
                /// Div Pre A/D, while the WC form reads Post Div, Pre A/D. Copy each text exactly
                /// rather than deriving it from a neighbour.
                /// </summary>
                public const string FcfPreDiv = "FCF, Pre Div";
                public const string FcfPostDivPreAd = "FCF, Post Div Pre A/D";
                public const string FcfPostDivPostAd = "FCF, Post Div Post A/D";
                public const string FcfPostDivPostAdPostDebtPostBuyback = "FCF, Post Div, Debt, Buyback, A/D";
                public const string FcfPostWcPreDiv = "FCF (including WC), Pre Div";
                public const string FcfPostWcPostDivPreAd = "FCF (including WC), Post Div, Pre A/D";
                public const string FcfPostWcPostDivPostAd = "FCF (including WC), Post Div, Post A/D";
                public const string FcfPostWcPostDivPostAdPostDebtPostBuyback = "FCF (including WC), Post Div, Debt, Buyback, A/D";

                public const string SbcExpense = "SBC Expense";
                public const string SbcMargin = "SBC Margin, %";
            }

            /// <summary>
            /// This group repeats the CashFlowStatement values but has no capitalized CFO Before WC
            /// variant, so only the lowercase spelling is available here.
            /// </summary>
            public static class CumulativeCashFlowStatement
            {
                // section headers
                public const string CfoSubsection = "CFO";
                public const string CfiSubsection = "CFI";
                public const string CffSubsection = "CFF";

                // subsections
                public const string CfoBeforeWc = "CFO before WC";
                public const string Cfo = "Net CFO";
                public const string Cfi = "Net CFI";
                public const string Cff = "Net CFF";
                public const string Fx = "FX";
                public const string NetChangeInCashBalance = "Net Change in Cash Balance";
                public const string BeginningCashBalance = "Beginning Cash Balance";
                public const string EndCashBalance = "Ending Cash Balance";
            }

            public static class SectionHeaders
            {
                public const string CashFlowSummary = "Cash Flow Summary";
            }
        }
        public static class SummaryPage
        {
            public static class BalanceSheetRatios
            {
                public const string LtmCashFLow = "LTM Cash Flow";
            }

            public static class CashFlowAnalysis
            {
                /// <summary>
                /// Same text as Model.CashFlowSummary.CfoBeforeWc, so a match on this text alone
                /// does not show which page a row is on.
                /// </summary>
                public const string CfaCfoBeforeWc = "Operating Cash Flow before WC";
                public const string CfaChangeInWc = "Change in WC";
                public const string CfaCoreFcfPreDiv = "Core FCF, Pre Div";
                /// <summary>
                /// Operating Cash Flow Per Share is a different text from the model's Cash Flow Per
                /// Diluted Share.
                /// </summary>
                public const string CfaCfoPerShare = "Operating Cash Flow Per Share";
            }

            public static class PerShareGrowthMetrics
            {
                public const string PerShareGrowthOperatingCashFlow = "Operating Cash Flow Per Share Growth";
            }

            public static class Sections
            {
                /// <summary>
                /// Per-Share Growth Metrics has a hyphen that the member name PerShareGrowthMetrics
                /// lacks; a comparison must use the value.
                /// </summary>
                public const string CapitalizationSummary = "Capitalization Summary";
                public const string CashFlowAnalysis = "Cash Flow Analysis";
                public const string PerShareGrowthMetrics = "Per-Share Growth Metrics";
                public const string BalanceSheetRatios = "Balance Sheet Ratios";
            }
        }
    }
}
