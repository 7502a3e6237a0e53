/*
 * Builds, per instance, a map from worksheet name to its period-metadata row names and a list of
 * standard worksheet names. Both start with Model, Drivers and Summary Page, and the constructor
 * then adds each standard supplemental worksheet of the given workbook. Each instance gets fresh
 * collections, so these additions do not leak between instances.
 */
using GardaNia;
using QuavaNix;
using System.Collections.Generic;

namespace ToolkitUtilities
{
    public class WorkbookMetadataHelper
    {
        /// <summary>
        /// Summary Page is built without an FP-days row name, so its FpDaysRowName is null.
        /// </summary>
        public Dictionary<string, PeriodMetadataStruct> WorksheetToPeriodMetadataRowNames { get; private set; } = new Dictionary<string, PeriodMetadataStruct>
        {
            {
                "Model", new PeriodMetadataStruct
                (
                    "Model",
                    "MO_Common_ColumnHeader",
                    "MO_Common_FPDays",
                    "MO_Common_QEndDate"
                )
            },
            {
                "Drivers", new PeriodMetadataStruct
                (
                    "Drivers",
                    "DW_Common_ColumnHeader",
                    "DW_Common_FPDays",
                    "DW_Common_QEndDate"
                )
            },
            {
                "Summary Page", new PeriodMetadataStruct
                (
                    "Summary Page",
                    "SP_Common_ColumnHeader",
                    qEndDateRowName: "SP_Common_QEndDate"
                )
            }
        };
        
        public List<string> StandardWorksheetNames { get; private set; } = new List<string>() { "Model", "Drivers", "Summary Page" };

        public WorkbookMetadataHelper(LanvoraWorkbook originalWorkbook)
        {
            // Checks for standard supplemental worksheets and adds their name to the standardWorksheetNames list (if they exist in the original workbook)
            foreach (QuavaNix.LanvoraWorksheets.StandardSupplementalWorksheet worksheet in originalWorkbook.StandardSupplementalWorksheets.Values)
            {
                // Appended after the three fixed names. The dictionary Add below throws
                // ArgumentException if a supplemental sheet shares a name with an existing key
                // such as "Model".
                StandardWorksheetNames.Add(worksheet.Name);
                // Both names are looked up scoped to this worksheet. When GetName returns null,
                // the matching row name in the struct is null.
                var fPDaysName = originalWorkbook.NamesManager.GetName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodDays, worksheet.Name);
                var quarterEndDateName = originalWorkbook.NamesManager.GetName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodEndDate, worksheet.Name);
                WorksheetToPeriodMetadataRowNames.Add(worksheet.Name, new PeriodMetadataStruct
                (
                    worksheet.Name,
                    worksheet.ColumnHeaderName,
                    fPDaysName?.NameIdentifier.FullIdentifier,
                    quarterEndDateName?.NameIdentifier.FullIdentifier
                ));
            }
        }
    }
}
