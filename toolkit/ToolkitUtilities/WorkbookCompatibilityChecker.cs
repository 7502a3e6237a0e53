/*
 * Provides two checks that first gather candidate worksheet names: Model and Drivers, plus each
 * sheet's "WS.LanvoraName" value that is not excluded and not already listed. Each check then
 * tests every candidate that exists as a worksheet: one looks for charts, the other for data more
 * than 20 columns past the last period header. Display names of matching sheets are appended to
 * the caller's list. Each check returns true when the list is non-empty afterwards, including
 * entries it held before the call.
 */
using System;
using QuavaNix;
using QuavaNix.NamesManagement;
using System.Collections.Generic;
using System.Linq;
using XlInterface;
using ToolkitUtilities.Helpers;
using QuavaNix.Construct;

namespace ToolkitUtilities
{
    public static class WorkbookCompatibilityChecker
    {
        /// <summary>
        /// Compared against the LanvoraName value, not the worksheet's own name, so sheets tagged
        /// with these values are never checked.
        /// </summary>
        private static readonly List<string> ExcludedStandardWorksheetNames = new List<string>
        {
            "Front Page", // Would be "FP" standard name, but has a different role than the Front Page in a standard workbook
            "Guidance", // "GU"
            "Summary Page", // "SP"
            "Historical Pricing", // "HP"
            "Update Log" // "UL"
        };

        public static bool CheckForIncompatibleCharts(IWorkbook activeWorkbook, ref List<string> worksheetsWithCharts)
        {
            List<string> standardWorksheetNames = new List<string> { "Model", "Drivers" };
            NamesManager namesManager = new NamesManager(activeWorkbook, true);
            foreach (IWorksheet worksheet in activeWorkbook.GetWorksheets())
            {
                // Looks up the name 'Sheet Name'!WS.LanvoraName, quoting the sheet name when
                // required. A missing name gives null, Convert.ToString turns it into "", and the
                // sheet is skipped.
                string lanvoraName = Convert.ToString(namesManager
                    .GetName($"{worksheet.Name.WrapInSingleQuotesIfRequired()}!WS.LanvoraName", null)
                    ?.RefersToValue);
                // The Contains checks keep the list free of duplicates, so a sheet is never tested
                // or reported twice.
                if (!string.IsNullOrEmpty(lanvoraName) &&
                    !standardWorksheetNames.Contains(lanvoraName) &&
                    !ExcludedStandardWorksheetNames.Contains(lanvoraName))
                {
                    standardWorksheetNames.Add(lanvoraName);
                }
            }
            foreach (string worksheetName in standardWorksheetNames)
            {
                // The collected values are used directly as worksheet names, so a value that
                // matches no sheet is silently skipped.
                if (activeWorkbook.CheckWorksheetExists(worksheetName))
                {
                    if (activeWorkbook.GetWorksheet(worksheetName).HasCharts())
                    {
                        // Reports the display name mapped from the standard name, not the standard
                        // name itself.
                        worksheetsWithCharts.Add(WorksheetNameMapper.GetCustomWorksheetName(worksheetName));
                    }
                }
            }

            if (!worksheetsWithCharts.Any())
            {
                return false;
            }
            return true;
        }

        public static bool CheckForWorkBeyondCustomizableRange(IWorkbook workbook, ref List<string> worksheetsWithUnsupportedCustomizableRange)
        {
            List<string> standardWorksheetNames = new List<string> { "Model", "Drivers" };
            NamesManager namesManager = new NamesManager(workbook, true);
            foreach (IWorksheet worksheet in workbook.GetWorksheets())
            {
                string lanvoraName = Convert.ToString(namesManager
                    .GetName($"{worksheet.Name.WrapInSingleQuotesIfRequired()}!WS.LanvoraName", null)
                    ?.RefersToValue);
                if (!string.IsNullOrEmpty(lanvoraName) &&
                    !standardWorksheetNames.Contains(lanvoraName) &&
                    !ExcludedStandardWorksheetNames.Contains(lanvoraName))
                {
                    standardWorksheetNames.Add(lanvoraName);
                }
            }
            foreach (string worksheetName in standardWorksheetNames)
            {
                if (workbook.CheckWorksheetExists(worksheetName))
                {
                    // A new LanvoraWorkbook wrapper is built for each sheet. The cast throws
                    // InvalidCastException if the sheet is not a StandardWorksheet.
                    StandardWorksheet worksheet = (StandardWorksheet) new LanvoraWorkbook(workbook).GetLanvoraWorksheetByWorksheetName(worksheetName);
                    // Last() throws if the sheet has no period headers.
                    var lastInputColumn = worksheet.ColumnManager.PeriodHeaders.Last().Value.Column;
                    // For example, with the last header in column 30, data ending at column 55
                    // gives 25 and is reported, while column 50 gives exactly 20 and is not.
                    if ((worksheet.Worksheet.GetLastDataCell().Column - lastInputColumn) > 20)
                    {
                        worksheetsWithUnsupportedCustomizableRange.Add(WorksheetNameMapper.GetCustomWorksheetName(worksheetName));
                    }
                }
            }

            if (!worksheetsWithUnsupportedCustomizableRange.Any())
            {
                return false;
            }
            return true;
        }
    }
}
