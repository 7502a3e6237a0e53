/*
 * Supplies the defined names a workbook must contain for the updater. A static base list of ten
 * names is copied on each GetNames call. The summary page header name is added only when a
 * worksheet named Summary Page exists. Each name field carries a ReferencingName attribute with
 * the same text as its value.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ToolkitUtilities.Constants;
using XlInterface;

namespace ToolkitCompatibilityChecks
{
    [ExcludeFromCodeCoverage]
    public class UpdaterRequireNames
    {
        [ReferencingName("MO_Section_ModelChecks")]
        private static readonly string SectionModelChecks = "MO_Section_ModelChecks";

        [ReferencingName("MO_Section_LastRow")]
        private static readonly string SectionLastRow = "MO_Section_LastRow";

        [ReferencingName("MO_Common_FPDays")]
        private static readonly string FiscalPeriodDays = "MO_Common_FPDays";

        [ReferencingName("MO_Common_ColumnHeader")]
        private static readonly string ModelColumnHeader = "MO_Common_ColumnHeader";

        [ReferencingName("MO.MRFPColumnNumber")]
        private static readonly string MRFPColumnNumber = "MO.MRFPColumnNumber";

        [ReferencingName("AA.CSIN")]
        private static readonly string AACsin = "AA.CSIN";

        [ReferencingName("AA.ModelVersion")]
        private static readonly string ModelVersion = "AA.ModelVersion";

        [ReferencingName("MO.MRFP")]
        private static readonly string MRFP = "MO.MRFP";

        [ReferencingName("FP.DataSourceName")]
        private static readonly string DataSourceName = "FP.DataSourceName";

        [ReferencingName("MO.CompanyName")]
        private static readonly string CompanyName = "MO.CompanyName";

        [ReferencingName("SP_Common_ColumnHeader")]
        private static readonly string SummaryPageColumnHeader = "SP_Common_ColumnHeader";

        /// <summary>
        /// Static initializers run in textual order, so the fields above are already set when this
        /// list is built. The list is shared by all instances.
        /// </summary>
        public static List<string> Names { get; } =
            new List<string>
            {
                SectionModelChecks, SectionLastRow, FiscalPeriodDays, ModelColumnHeader, MRFPColumnNumber,
                AACsin, ModelVersion, MRFP, DataSourceName, CompanyName
            };

        private readonly IWorkbook workbook;

        public List<string> GetNames()
        {
            // Copies the shared list so that adding the summary page name never changes the static
            // Names list.
            var names = new List<string>(Names);
            if (workbook.CheckWorksheetExists("Summary Page"))
            {
                names.Add(SummaryPageColumnHeader);
            }

            return names;
        }
        
        public UpdaterRequireNames(IWorkbook workbook)
        {
            this.workbook = workbook;
        }
    }
}
