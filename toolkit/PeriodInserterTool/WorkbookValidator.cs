/*
 * Rejects a workbook whose standard worksheets disagree with the Model worksheet's periods. It
 * checks every worksheet first and then throws one PeriodInserterException that names all
 * offending worksheets.
 */
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities;

namespace PeriodInserterTool
{
    public static class WorkbookValidator
    {
        public static void CheckIfWorksheetsHaveSamePeriods(LanvoraWorkbook lanvoraWorkbook, WorkbookMetadataHelper metadataHelper)
        {
            List<string> worksheetsWithDifferentPeriods = new List<string>();
            List<Period> modelPeriods = lanvoraWorkbook.GetColumnManagerByWorksheet("Model").PeriodHeaders.Keys.ToList();
            foreach (string worksheetName in metadataHelper.StandardWorksheetNames)
            {
                // Standard worksheets that do not exist in the workbook are skipped rather than
                // reported.
                if (lanvoraWorkbook.Workbook.CheckWorksheetExists(worksheetName))
                {
                    List<Period> periods = lanvoraWorkbook.GetColumnManagerByWorksheet(worksheetName).PeriodHeaders.Keys.ToList();
                    // Worksheets other than the Summary Page must match the Model's periods
                    // exactly in count and order. The Summary Page is flagged only when it has the
                    // same count but a different sequence, so a Summary Page with a different
                    // number of periods passes.
                    if ((worksheetName == "Summary Page" && modelPeriods.Count == periods.Count && !modelPeriods.SequenceEqual(periods)) || (worksheetName != "Summary Page" && !(modelPeriods.Count == periods.Count && modelPeriods.SequenceEqual(periods))))
                    {
                        worksheetsWithDifferentPeriods.Add(worksheetName);
                    }
                }
            }
            if (worksheetsWithDifferentPeriods.Any())
            {
                throw new PeriodInserterException($"{StringHelper.CreateWorksheetListString(worksheetsWithDifferentPeriods)} have different periods compared to the Model worksheet. Please make sure those worksheets have same periods before inserting periods.");
            }
        }
    }
}
