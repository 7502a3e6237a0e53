/*
 * Decides whether a worksheet of a drop-in template suits a workbook by matching its
 * comma-separated ReportingFrequency and PeriodOrder lists against the workbook's values. For
 * custom templates, an empty list accepts every value.
 */
using QuavaNix.ColumnManagement.Constants;
using DropInTemplateTool.DropInTemplateFetcher;
using System.Linq;

namespace DropInTemplateTool
{
    public static class DropInTemplateFilter
    {
        public static bool IsReportingFrequencyCompatible(WorksheetMetadata sheetMetadata, PeriodLayout reportingFrequency, bool isCustom)
        {
            // Only custom templates get this pass; for a non-custom template the list is always
            // split and searched.
            if (isCustom && string.IsNullOrEmpty(sheetMetadata.ReportingFrequency))
            {
                return true;
            }
            else
            {
                // Entries are compared exactly as split, with no trimming or case folding.
                // Example: "Annual,Quarterly" with layout Quarterly gives ["Annual","Quarterly"],
                // which contains "Quarterly", so the result is true.
                if (sheetMetadata.ReportingFrequency.Split(',').ToList().Contains(reportingFrequency.ToString()) == false)
                    return false;
                else
                    return true;
            }
        }

        public static bool IsPeriodOrderCompatible(WorksheetMetadata sheetMetadata, string periodOrder, bool isCustom)
        {
            if (isCustom && string.IsNullOrEmpty(sheetMetadata.PeriodOrder))
            {
                return true;
            }
            else
            {
                // Same exact split-and-match rule as for reporting frequency, applied to the
                // period order string passed in by the caller.
                if (sheetMetadata.PeriodOrder.Split(',').ToList().Contains(periodOrder) == false)
                    return false;
                else
                    return true;
            }
        }
    }
}
