/*
 * Lists the names of metadata items kept in a workbook, together with three small groups of fixed
 * value strings. Each other name in the class is formed at compile time by prefixing a description
 * with AaNameConvention, so changing that prefix changes every one of those names at once. Some
 * descriptions use dots to group related items, and several differ in wording from their member
 * names, so a search in a workbook must use the value.
 */
namespace GardaNia { public static partial class LanvoraNames
{
    public static class WorkbookMeta
    {
        // for names that are unrecognized by the program,
        // this is a string that, if found at the start of the name text,
        // describes the function of the name
        public const string AaNameConvention = "AA.";
        /// <summary>
        /// Concatenating two constants is itself a constant, so CompareQuartersMrq is the literal
        /// text AA.CompareQuarters.LatestMRQ, and callers compiled against it carry that text.
        /// </summary>
        public const string CompareQuartersMrq = AaNameConvention + "CompareQuarters.LatestMRQ";
        public const string HardcodeCheckerMrq = AaNameConvention + "HardcodeChecker.LatestMRQ";
        public const string ModelChecksVersionNumber = AaNameConvention + "ModelChecks.LatestVersionNumber";
        public const string ModelChecksMrq = AaNameConvention + "ModelChecks.LatestMRQ";
        public const string ModelColumnOrder = AaNameConvention + "ModelColumnOrder";
        public const string ModelVersion = AaNameConvention + "ModelVersion";
        public const string CurationVersion = AaNameConvention + "CurationVersion";
        public const string NonLibraryWideCurationVersion = AaNameConvention + "NonLibraryWideCurationVersion";
        public const string PersonalMacroVersionNumber = AaNameConvention + "PersonalMacro.VersionNumber";
        public const string TemplateVersion = AaNameConvention + "TemplateVersion";
        /// <summary>
        /// VerifyUnitsModelVersion holds AA.VerifyUnitsAtModelVersion, and the next member,
        /// RowLabelModelMrq, holds AA.RowLabelerRunPeriod; their values do not repeat the member
        /// names.
        /// </summary>
        public const string VerifyUnitsModelVersion = AaNameConvention + "VerifyUnitsAtModelVersion";
        public const string RowLabelModelMrq = AaNameConvention + "RowLabelerRunPeriod";
        public const string MetadataVersion = AaNameConvention + "MetadataVersion";
        public const string Csin = AaNameConvention + "CSIN";
        public const string Cik = AaNameConvention + "CIK";
        public const string UpdateType = AaNameConvention + "UpdateType";
        public const string ModelUpdateStatus = AaNameConvention + "ModelUpdateStatus";
        /// <summary>
        /// The three PartialUpdate names share the AA.PartialUpdate. prefix and differ only in
        /// their final segment.
        /// </summary>
        public const string PartialUpdateIsAvailable = AaNameConvention + "PartialUpdate.IsAvailable";
        public const string PartialUpdateBsAvailable = AaNameConvention + "PartialUpdate.BsAvailable";
        public const string PartialUpdateCfsAvailable = AaNameConvention + "PartialUpdate.CfsAvailable";
        /// <summary>
        /// Any reference to SubyearType is flagged as obsolete at build time, but the constant
        /// still resolves to AA.SubyearType.
        /// </summary>
        [System.Obsolete("The data stored in this named item does not account for QHFY models. Use ColumnManager.PeriodLayout instead.")]
        public const string SubyearType = AaNameConvention + "SubyearType";
        /// <summary>
        /// The stored text is AA.CurrencyMatch, much shorter than the member name, and
        /// AttemptedTemplateUpgrade below reverses its words as AA.TemplateUpgradeAttempted.
        /// </summary>
        public const string ReportingTradingCurrencyMatch = AaNameConvention + "CurrencyMatch";
        public const string AlternatePriceSourceStartPeriod = AaNameConvention + "AlternatePriceSourceStartPeriod";
        public const string AttemptedTemplateUpgrade = AaNameConvention + "TemplateUpgradeAttempted";
        public const string FrcLastRunModelVersion = AaNameConvention + "FRC.LatestRunOnModelVersion";
        public const string PeriodGrouperVersion = AaNameConvention + "PeriodGrouperVersion";
        public const string DriversSheetVersion = AaNameConvention + "DriversWorksheetVersion";
        public const string ColorizerVersion = AaNameConvention + "ColorizerVersion";
        public const string StartWorkModelVersion = AaNameConvention + "StartWorkModelVersion";
        public const string StartWorkType = AaNameConvention + "StartWorkType";
        public const string ModelAreaTemplates = AaNameConvention + "ModelAreaTemplates";
        public const string ModelColorScheme = AaNameConvention + "ModelColorScheme";
        public const string PeriodLayout = AaNameConvention + "PeriodLayout";
        public const string FreeCashFlow = AaNameConvention + "FreeCashFlow";
        public const string RowNameEnforcerVersion = AaNameConvention + "RowNameEnforcerVersion";
        public const string ModifiedWithTestYmlFile = AaNameConvention + "ModifiedWithTestYmlFile";
        // same as PeriodGrouperVersion, left for backward compatibility
        public const string AnnualGroupedFormat = AaNameConvention + "PeriodGrouperVersion";

        // guidance analyzer
        public const string GuidanceAnalysisRevenueVersion = AaNameConvention + "GuidanceAnalysisRevenueVersion";
        /// <summary>
        /// Each guidance name is AA.GuidanceAnalysis followed by a metric and the word Version,
        /// except for the three EPS names at the end of the list.
        /// </summary>
        public const string GuidanceAnalysisGrossMerchandiseValueVersion =
            AaNameConvention + "GuidanceAnalysisGrossMerchandiseValueVersion";
        public const string GuidanceAnalysisGrossProfitVersion =
            AaNameConvention + "GuidanceAnalysisGrossProfitVersion";
        public const string GuidanceAnalysisEbitdaVersion =
            AaNameConvention + "GuidanceAnalysisEbitdaVersion";
        public const string GuidanceAnalysisEbitVersion =
            AaNameConvention + "GuidanceAnalysisEbitVersion";
        public const string GuidanceAnalysisEbtVersion =
            AaNameConvention + "GuidanceAnalysisEbtVersion";
        public const string GuidanceAnalysisAdjustedGrossProfitVersion =
            AaNameConvention + "GuidanceAnalysisAdjustedGrossProfitVersion";
        public const string GuidanceAnalysisAdjustedEbitdaVersion =
            AaNameConvention + "GuidanceAnalysisAdjustedEbitdaVersion";
        public const string GuidanceAnalysisAdjustedEbitVersion =
            AaNameConvention + "GuidanceAnalysisAdjustedEbitVersion";
        public const string GuidanceAnalysisAdjustedEbtVersion =
            AaNameConvention + "GuidanceAnalysisAdjustedEbtVersion";
        public const string GuidanceAnalysisNonGaapGrossProfitVersion =
            AaNameConvention + "GuidanceAnalysisNonGaapGrossProfitVersion";
        public const string GuidanceAnalysisNonGaapEbitdaVersion =
            AaNameConvention + "GuidanceAnalysisNonGaapEbitdaVersion";
        public const string GuidanceAnalysisNonGaapEbitVersion =
            AaNameConvention + "GuidanceAnalysisNonGaapEbitVersion";
        public const string GuidanceAnalysisNonGaapEbtVersion =
            AaNameConvention + "GuidanceAnalysisNonGaapEbtVersion";
        /// <summary>
        /// These three EPS names have no Version suffix, so a pattern that expects it would miss
        /// them.
        /// </summary>
        public const string GuidanceAnalysisWabEps =
            AaNameConvention + "GuidanceAnalysisWabEps";
        public const string GuidanceAnalysisWadEps =
            AaNameConvention + "GuidanceAnalysisWadEps";
        public const string GuidanceAnalysisWadAdjustedEps =
            AaNameConvention + "GuidanceAnalysisWadAdjustedEps";

        /// <summary>
        /// Unlike the names above, these strings carry no AA. prefix.
        /// </summary>
        public static class ColorSchemeNames
        {
            public const string Lanvora = "Lanvora";
            public const string Classic = "Classic";
        }

        public static class ModelOrderNames
        {
            /// <summary>
            /// Both order strings have the same letters and length and differ only in the order of
            /// those letters, so they must be compared as whole values.
            /// </summary>
            public const string GroupedByPeriod = "QFYQFY";
            public const string GroupedByType = "QQFYFY";
        }

        public static class UpdateTypes
        {
            /// <summary>
            /// PeriodUpdatePartial is the single word Partial, which is not the same as the
            /// AA.PartialUpdate. prefix used by the names above.
            /// </summary>
            public const string PeriodUpdatePartial = "Partial";
            public const string PeriodUpdateRegular = "Regular";
        }
    }
}
}
