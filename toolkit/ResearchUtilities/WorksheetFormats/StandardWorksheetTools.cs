/*
 * Finds worksheets that look like standard sheets. A sheet qualifies when its last data column
 * matches the model's last column, or when the workbook wraps it as a StandardWorksheet. The
 * non-Lanvora variant then drops any sheet whose name matches a Lanvora worksheet, while
 * GetAllStandardWorksheets works from the wrapped worksheets instead.
 */
using System;
using GardaNia;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using XlInterface;
using System.Collections;

using StandardSupplementalWorksheet = QuavaNix.LanvoraWorksheets.StandardSupplementalWorksheet;


namespace ResearchUtilities.WorksheetFormats
{
    public static class StandardWorksheetTools
    {
        public static IEnumerable<IWorksheet> GetNonLanvoraStandardLikeWorksheets(LanvoraWorkbook lanvoraWorkbook)
        {
            return GetAllStandardLikeWorksheets(lanvoraWorkbook).Where(w => !lanvoraWorkbook.LanvoraWorksheets.Select(cw => cw.Name).Contains(w.Name));
        }

        /// <summary>
        /// Returns all worksheets that are standard, either because they have the same # columns as model
        /// or because they are StandardWorksheets
        /// </summary>
        /// <param name="lanvoraWorkbook"></param>
        /// <returns></returns>
        public static IEnumerable<IWorksheet> GetAllStandardLikeWorksheets(LanvoraWorkbook lanvoraWorkbook)
        {
            var modelLastColumnNumber = lanvoraWorkbook.Model.GetLastColumnNumber(true);
            // For example, if the model's last column is 40, any sheet whose last data cell sits
            // in column 40 qualifies even without a wrapper.
            return lanvoraWorkbook.Workbook.GetWorksheets().Where(w => w.GetLastDataCell().Column == modelLastColumnNumber || lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(w.Name) is StandardWorksheet);
        }

        public static IEnumerable<StandardWorksheet> GetAllStandardWorksheets(LanvoraWorkbook lanvoraWorkbook)
        {
            // Wrapped sheets that do not exist in the workbook are skipped before the cast.
            return lanvoraWorkbook.LanvoraWorksheets.Where(w => w.Exists() && w is StandardWorksheet).Select(w => (StandardWorksheet)w);
        }
    }
}
