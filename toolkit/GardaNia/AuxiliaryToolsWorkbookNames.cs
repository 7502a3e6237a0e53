/*
 * Holds the fixed name strings for a data-inclusion template workbook, split into single cells and
 * ranges, with a further group of template checklist, share-count and conversion-ratio names.
 * Callers read these strings to find the named items they need. Because the outer class is
 * partial, these groups sit beside NameComponents and WorkbookMeta under the same class.
 */
namespace GardaNia { public static partial class LanvoraNames
{
    public static class AuxiliaryToolsWorkbookNames
    {
        public static class DataInclusionTemplate
        {
            public static class Cells
            {
                /// <summary>
                /// These are static readonly fields rather than constants, so their values are set
                /// at type initialization and cannot be used as switch case labels or attribute
                /// arguments. Cell names put a dot after the DT prefix, whereas the range names
                /// below use an underscore; keep that difference when adding a name.
                /// </summary>
                public static readonly string CompanyName = "DT.CompanyName";
                public static readonly string CompanyBloombergTicker = "DT.Ticker";
                public static readonly string Csin = "DT.CSIN";

                // fp_wk.templateversion value from model
                public static readonly string OriginalModelVersion = "DT.OriginalModelVersion";
            }

            public static class Ranges
            {
                public static readonly string ColumnSourceFileDescription = "DT_Column_SourceFileDescription";
                public static readonly string PeriodEndDate = "DT_Common_QEndDate";
                public static readonly string ColumnHeader = "DT_Common_ColumnHeader";
                // colors cells per row, based on whether the file was manually verified as representative of the model
                public static readonly string Check = "DT_Column_Check";
                public static readonly string Unit = "DT_Column_UnitString";
                public static readonly string RowDescription = "DT_Column_RowDescription";
                public static readonly string MoName = "DT_Column_MoName";

                public static class TemplateDataImport
                {
                    /// <summary>
                    /// Every name in this group starts with FP_Template_, unlike the DT_ names of
                    /// the enclosing class, so a lookup filtered on the DT prefix will not find
                    /// them.
                    /// </summary>
                    public static readonly string ScenarioChange = "FP_Template_Checklist_ScenarioChange";
                    public static readonly string CollectiveMetrics = "FP_Template_Checklist_Collection";
                    public static readonly string OptionsNoncumulative = "FP_Template_Checklist_Options_Noncumulative";
                    public static readonly string Rsa = "FP_Template_Checklist_RSAs";
                    public static readonly string MultipleTickers = "FP_Template_Checklist_Tickers";
                    public static readonly string StockSplit = "FP_Template_Checklist_StockSplit";
                    public static readonly string Adr = "FP_Template_Checklist_ADR";
                    public static readonly string CoverPageMissing = "FP_Template_Checklist_CoverPageData";
                    public static readonly string CoverPageDate = "FP_Template_Date_CoverPage";
                    public static readonly string CoverPageBase = "FP_Template_ShareCount_CoverPage_BaseScenario";
                    public static readonly string EopBase = "FP_Template_ShareCount_EoP_BaseScenario";

                    // for LOBSTER-172-A.2.1
                    public static readonly string EopSharesIssued =
                        "FP_Template_ShareCount_EoP_TreasuryScenario_SharesIssued";
                    /// <summary>
                    /// The trailing _SharesIssued and _Treasury segments of these two full names
                    /// match EopMixSharesIssuedSuffix and EopMixTreasurySuffix below.
                    /// </summary>
                    public static readonly string EopTreasury =
                        "FP_Template_ShareCount_EoP_TreasuryScenario_Treasury";

                    // for LOBSTER-283-A.3.1
                    public static readonly string CoverPageMultipleTemplate = "FP_Template_ShareCount_CoverPage_MultipleScenario_Class";

                    // for LOBSTER-284-A.3.2
                    public static readonly string EopMultipleTemplate = "FP_Template_ShareCount_EoP_MultipleScenario_Class";

                    // for LOBSTER-286-A.3.4
                    public static readonly string EopMixTemplate = "FP_Template_ShareCount_EoP_MixScenario_Class";
                    /// <summary>
                    /// These suffixes begin with an underscore and are not complete names on their
                    /// own; appending one to EopMixTemplate gives, for example,
                    /// FP_Template_ShareCount_EoP_MixScenario_Class_Treasury.
                    /// </summary>
                    public static readonly string EopMixTreasurySuffix = "_Treasury";
                    public static readonly string EopMixSharesIssuedSuffix = "_SharesIssued";

                    /// <summary>
                    /// The trailing underscore lets a key be appended directly, so
                    /// FP_Template_ConversionRatio_ plus X gives FP_Template_ConversionRatio_X.
                    /// </summary>
                    public static readonly string ConversionRatioBase = "FP_Template_ConversionRatio_";
                }
            }
        }
    }
}
}
