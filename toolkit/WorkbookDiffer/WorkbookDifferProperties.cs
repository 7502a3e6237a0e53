/*
 * Builds the per-worksheet diff setup from the options during construction. Each named worksheet
 * must exist as a standard worksheet in both workbooks. Its start and end rows are resolved from
 * named ranges plus offsets, and its historical and forecast columns to compare are collected into
 * PeriodsToDiff. Construction therefore throws WorkbookDifferException on a missing or
 * non-standard worksheet, or on a row name that is absent, null or on another sheet. The origin
 * workbook's metadata and column managers decide which columns count as historical and which as
 * forecast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Exceptions;

namespace WorkbookDiffer
{
    public class WorkbookDifferProperties
    {
        internal LanvoraWorkbook OriginWorkbook { get; set; }
        public LanvoraWorkbook ModifiedWorkbook { get; set; }
        internal WorkbookDiffingOptions Options { get; }
        public Dictionary<string, WorksheetDifferProperties> WorksheetsToDiffProperties { get; }

        /// <summary>
        /// Keyed by worksheet name; each list holds historical columns first, then forecast
        /// periods, in the order the two loaders append them.
        /// </summary>
        internal Dictionary<string, List<ColumnToDiff>> PeriodsToDiff { get; } =
                    new Dictionary<string, List<ColumnToDiff>>();


        public WorkbookDifferProperties(LanvoraWorkbook origin, LanvoraWorkbook modified, WorkbookDiffingOptions options)
        {
            // Set properties of WorkbookDifferProperties object tied to object
            OriginWorkbook = origin;
            ModifiedWorkbook = modified;
            Options = options;
            // Must run after OriginWorkbook, ModifiedWorkbook and Options are assigned, because
            // loading reads all three; a worksheet name repeated in the options makes
            // Dictionary.Add throw.
            WorksheetsToDiffProperties = LoadWorksheetsToDiff(Options.WorksheetDiffingOptions);
        }

        /// <summary>
        /// Load the worksheets to diff and their properties
        /// For example, for a monthly dimension table it is the start to end rows
        /// </summary>
        /// <param name="worksheetDiffingOptions">Options for the worksheet diffing</param>
        private Dictionary<string, WorksheetDifferProperties> LoadWorksheetsToDiff(List<WorksheetDiffingOptions> worksheetDiffingOptions)
        {
            // Temp dictionary
            var worksheetDiffProps = new Dictionary<string, WorksheetDifferProperties>();
            foreach (var worksheet in worksheetDiffingOptions)
            {
                worksheetDiffProps.Add(worksheet.WorksheetName, LoadWorksheetRangeToDiff(worksheet));
            }
            return worksheetDiffProps;
        }

        /// <summary>
        /// Loads the rows and columns to diff for a worksheet
        /// </summary>
        /// <param name="worksheet">Worksheet to load the dictionary</param>
        /// <returns>Returns a WorksheetDifferProperty of the worksheet</returns>
        private WorksheetDifferProperties LoadWorksheetRangeToDiff(WorksheetDiffingOptions worksheet)
        {
            // Presence is checked by exact, case-sensitive name in each workbook before the
            // wrapped worksheets are looked up.
            if (!OriginWorkbook.Workbook.GetWorksheets().Any(c => c.Name.Equals(worksheet.WorksheetName)))
            {
                throw new WorkbookDifferException("The OriginalWorkbook does not have the worksheet \"" + worksheet.WorksheetName + "\"");
            }
            if (!ModifiedWorkbook.Workbook.GetWorksheets().Any(c => c.Name.Equals(worksheet.WorksheetName)))
            {
                throw new WorkbookDifferException("The Modified Workbook does not have the worksheet " + worksheet.WorksheetName);
            }

            // The as cast yields null for a sheet that exists but is not a StandardWorksheet,
            // which sends control to the exception in the else branch.
            var originWorksheet = OriginWorkbook.LanvoraWorksheets.Find(c => c.Name.Equals(worksheet.WorksheetName)) as
            StandardWorksheet;
            var modifiedWorksheet = ModifiedWorkbook.LanvoraWorksheets.Find(c => c.Name.Equals(worksheet.WorksheetName)) as 
            StandardWorksheet;

            if (originWorksheet != null && modifiedWorksheet != null)
            {
                // Historical columns are appended before forecast ones, which fixes the order of
                // this worksheet's list.
                LoadHistoricalPeriodsToDiff(worksheet.WorksheetName);
                LoadForecastPeriodsToDiff(worksheet.WorksheetName);

                // Last() throws on an empty sequence, so the modified sheet needs at least one
                // period header and one column header; for example, if the last period header is
                // in column 20, the first column after the periods is 21.
                var modifiedFirstColumnAfterPeriods = modifiedWorksheet.ColumnManager.PeriodHeaders.Last().Value.Column + 1;
                var modifiedLastHeaderColumn = modifiedWorksheet.ColumnManager.ColumnHeaders.Last().Value.Column;

                // Arguments are the modified start and end rows and column range, then the same
                // for the origin. The modified column range stops at its last period header, while
                // the origin range runs to the sheet's last column.
                return new WorksheetDifferProperties(
                    originWorksheet.Name,
                    modifiedWorksheet,
                    originWorksheet,
                    GetRowNumberByRowName(modifiedWorksheet, worksheet.StartRowName, worksheet.StartRowOffset),
                    GetRowNumberByRowName(modifiedWorksheet, worksheet.EndRowName, worksheet.EndRowOffset),
                    1,
                    modifiedWorksheet.ColumnManager.PeriodHeaders.Last().Value.Column,
                    GetRowNumberByRowName(originWorksheet, worksheet.StartRowName, worksheet.StartRowOffset),
                    GetRowNumberByRowName(originWorksheet, worksheet.EndRowName, worksheet.EndRowOffset),
                    1,
                    // Probably won't need the Hardcode 1 for Start Column Number, but just in Case of Financial
                    // Statements, IE: Modified sheet doesn't have a Col B.
                    originWorksheet.GetLastColumnNumber(),
                    modifiedFirstColumnAfterPeriods,
                    modifiedLastHeaderColumn);
            }
            else
            {
                throw new WorkbookDifferException("The worksheet to diff ('" + worksheet.WorksheetName + "') is not a StandardWorksheet. Only StandardWorksheets can be diffed.");
            }
        }

        /// <summary>
        /// Loads the column headers that are historical to check for diffs
        /// </summary>
        /// <param name="worksheetName">Wworksheet name</param>
        private void LoadHistoricalPeriodsToDiff(string worksheetName)
        {
            // FirstOrDefault gives null when no entry of that category is configured;
            // AllHistorical wins over Mrq when both are present.
            var cellAll = Options.PeriodsToDiff.Where(p => p.PeriodType == PeriodTypesToDiff.AllHistorical).FirstOrDefault();
            var cellMrq = Options.PeriodsToDiff.Where(p => p.PeriodType == PeriodTypesToDiff.Mrq).FirstOrDefault();

            // Create a new periodToDiff list if not already there
            if (!PeriodsToDiff.ContainsKey(worksheetName))
            {
                PeriodsToDiff.Add(worksheetName, new List<ColumnToDiff>());
            }

            if (cellAll != null)
            {
                // Checks columns 1 through the origin's MrqColumnNumber inclusive and keeps only
                // those for which the column manager returns a column; with MrqColumnNumber 8,
                // columns 1 to 8 are checked.
                for (int i = 1; i <= OriginWorkbook.Meta.MrqColumnNumber; i++)
                {
                    var column = OriginWorkbook.GetColumnManagerByWorksheet(worksheetName).GetColumnByColumnNumber(i);

                    if (column != null)
                    {
                        PeriodsToDiff[worksheetName].Add(new ColumnToDiff(column, true));
                    }
                }
            }
            else if (cellMrq != null)
            {
                // In this case the list gets only the origin manager's MostRecentPeriod.
                PeriodsToDiff[worksheetName].Add(new ColumnToDiff(OriginWorkbook.GetColumnManagerByWorksheet(worksheetName).
                MostRecentPeriod, true));
            }
        }

        /// <summary>
        /// Loads the forecast periods to the diff dictionary
        /// </summary>
        /// <param name="worksheetName">Worksheet name</param>
        private void LoadForecastPeriodsToDiff(string worksheetName)
        {
            var columnManager = OriginWorkbook.GetColumnManagerByWorksheet(worksheetName);

            // AllForecasted wins over MrqPlusOne when both are configured.
            var cellAll = Options.PeriodsToDiff.Where(p => p.PeriodType == PeriodTypesToDiff.AllForecasted).FirstOrDefault();
            var cellMrqPlus1 = Options.PeriodsToDiff.Where(p => p.PeriodType == PeriodTypesToDiff.MrqPlusOne).FirstOrDefault();

            // Create a new periodToDiff list if not already there
            if (!PeriodsToDiff.ContainsKey(worksheetName))
            {
                PeriodsToDiff.Add(worksheetName, new List<ColumnToDiff>());
            }

            if (cellAll != null)
            {
                // The upper bound comes from the origin's Model worksheet, not from worksheetName,
                // and the explicit cast throws if Model is not a StandardWorksheet; columns with
                // no period are skipped.
                for (int i = OriginWorkbook.Meta.MrqColumnNumber + 1; i <= ((StandardWorksheet)OriginWorkbook.Model).GetLastColumnNumber(); i++)
                {
                    Period period = columnManager.GetPeriodByColumnNumber(i);
                    if (period != null)
                    {
                        PeriodsToDiff[worksheetName].Add(new ColumnToDiff(period, false));
                    }
                }
            }
            else if (cellMrqPlus1 != null)
            {
                // Only the one column after MrqColumnNumber is tried; MrqColumnNumber 8 gives
                // column 9, which is skipped if it has no period.
                var period = columnManager.GetPeriodByColumnNumber(OriginWorkbook.Meta.MrqColumnNumber + 1);
                if (period != null)
                {
                    PeriodsToDiff[worksheetName].Add(new ColumnToDiff(period, false));
                }
            }
        }

        /// <summary>
        /// Gets the row number of the named range
        /// </summary>
        /// <param name="rowName">The range name that we are using a row delineator</param>
        /// <returns>Returns the row number of the named range</returns>
        private int GetRowNumberByRowName(StandardWorksheet worksheet, string rowName, int? offset = null)
        {
            var workbook = worksheet.LanvoraWorkbook.Workbook;

            // The name is resolved in the given worksheet's own workbook, and this runs for both
            // modified and origin sheets, so the row name must exist in both workbooks.
            if (workbook.CheckNameExists(rowName))
            {
                var rowRange = workbook.GetRangeByName(rowName);

                if (rowRange != null)
                {
                    if (rowRange.Worksheet.Name.Equals(worksheet.Name))
                    {
                        // The offset is added to the named range's row; a name on row 12 with
                        // offset -2 gives row 10, and with no offset it gives 12.
                        return offset != null ? rowRange.Row + (int)offset : rowRange.Row;
                    }
                    else
                    {
                        worksheet.LanvoraWorkbook.Workbook.GetNamedItem(rowName);
                        throw new WorkbookDifferException("The range referred to by the row name '" + rowName + "' in worksheet " + worksheet.Name + " belongs to a different worksheet.");
                    }
                }
                else
                {
                    throw new WorkbookDifferException("The range referred to by the row name '" + rowName + "' is null.");
                }
            }
            else
            {
                throw new WorkbookDifferException("The row name for diffing dimensions ('" + rowName + "') was not found in either the original or the modified workbook.");
            }
        }
    }
}
