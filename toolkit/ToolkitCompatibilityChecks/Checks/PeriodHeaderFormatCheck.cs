/*
 * Validates the period header cells on the Model and Drivers sheets and collects the address of
 * each cell whose value is not a valid period string. The constructor reads whether the workbook
 * uses the annual-grouped column order. That flag lets blank divider columns pass and adds a note
 * to the failure text. Run first obtains a column manager for every standard and supplemental
 * sheet, and records any sheet whose manager reports duplicate periods. If any duplicates were
 * found, Run throws instead of returning a result. Failures are marked not fixable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.Exceptions;
using ToolkitErrorCodeExceptions = ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using XlInterface;

namespace ToolkitCompatibilityChecks.Checks
{
    public class PeriodHeaderFormatCheck : ICompatibilityCheck
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// Set once in the constructor. It is true only when the AA.ModelColumnOrder name's value
        /// equals the literal compared against there.
        /// </summary>
        private readonly bool isAnnualGrouped;

        public string CheckName => "Period Header Format";

        /// <summary>
        /// Only these two sheets have their header cells validated. Supplemental sheets are visited
        /// solely for the duplicate-period test.
        /// </summary>
        private readonly List<string> standardWorksheets = new List<string>()
        {
            "Model",
            "Drivers"
        };
        
        private readonly string passDescription = "All of the period headers in row 5 exist and are in the correct format in your model.";

        public PeriodHeaderFormatCheck(IWorkbook activeWorkbook)
        {
            lanvoraWorkbook = new LanvoraWorkbook(activeWorkbook);

            // Is annualGrouped?
            var namesManager = lanvoraWorkbook.NamesManager;
            var modelColumnOrderName = namesManager.GetName("AA.ModelColumnOrder");
            // A missing name yields null through ?. and so false. The explicit cast expects a
            // non-null value to be a string and would throw otherwise.
            isAnnualGrouped = (string)modelColumnOrderName?.RefersToValue == "QQFYFY";
        }

        public CompatibilityCheckResult Run()
        {
            var failedPeriodColumnCellAddressesDictionary = new Dictionary<string, List<string>>();
            List<string> worksheetsWithDuplicatePeriods = new List<string>();
            List<string> worksheetsColumnHeaderRows = new List<string>();

            var worksheetsToCheck = new List<string>();
            worksheetsToCheck.AddRange(standardWorksheets);
            // Supplemental sheets are appended after Model and Drivers. Model is therefore
            // processed first, and its failed addresses exist by the time Drivers is checked.
            worksheetsToCheck.AddRange(lanvoraWorkbook.StandardSupplementalWorksheets.Keys);
            foreach (var worksheetName in worksheetsToCheck)
            {
                var lanvoraWorksheet = (StandardWorksheet)lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(worksheetName);
                // This is called before the skip test so that duplicate periods are recorded for
                // supplemental sheets too. A null manager means the sheet is absent or its manager
                // could not be built.
                ColumnManager columnManager = GetColumnManagerForWorksheet(lanvoraWorksheet, ref worksheetsWithDuplicatePeriods, ref worksheetsColumnHeaderRows);

                // A sheet is skipped when it is absent, when it is not Model or Drivers, or when
                // it has no column manager. A skipped sheet gets no dictionary entry.
                if (lanvoraWorksheet.Worksheet == null || !standardWorksheets.Contains(worksheetName) || columnManager == null) continue;
                failedPeriodColumnCellAddressesDictionary.Add(worksheetName, new List<string>());
                
                
                // The checked range runs from the first working column to the column of the last
                // period header in the manager's order, on the common column header row.
                int lastFYPeriodColumn = columnManager.PeriodHeaders.Last().Value.Column;
                var periodHeaderRange = lanvoraWorksheet.GetCommonColumnHeaderRange()
                    .ChangeColumns(lanvoraWorksheet.FirstWorkingColumnNumber, lastFYPeriodColumn);
                var periodHeaderCells = periodHeaderRange.GetCells();
                
                foreach (var periodCell in periodHeaderCells)
                {
                    if (!Period.IsValidPeriodString(periodCell.Value?.ToString()))
                    {
                        if (isAnnualGrouped)
                        {
                            // In an annual-grouped model, an empty cell is skipped only when its
                            // neighbours mark it as a divider column. Any other empty cell is
                            // still reported.
                            if (string.IsNullOrEmpty(periodCell.Value?.ToString()) && CellIsDividerColumnHeader(periodCell, columnManager))
                                continue;
                        }

                        // On a non-Model sheet, a bad header is not reported again when its only
                        // direct precedent is a Model cell that is already listed. This way a
                        // single bad Model header is shown once, not once per linked sheet.
                        if (worksheetName != "Model")
                        {
                            // Model has no entry when its sheet was skipped, so an empty list
                            // stands in and every bad cell on this sheet is reported.
                            var modelWorksheetCellAddress = failedPeriodColumnCellAddressesDictionary.TryGetValue("Model", out var modelCellAddresses) ? modelCellAddresses : new List<string>();
                            var directPrecedents = periodCell.DirectPrecedentsByString;
                            if (!(directPrecedents.Count() == 1
                                  && modelWorksheetCellAddress.Contains(directPrecedents.First()
                                      .GetAddress(true, true, false, true))))
                                failedPeriodColumnCellAddressesDictionary[worksheetName]
                                    .Add(periodCell.GetAddress(true, true, false, true));
                        }
                        else
                            failedPeriodColumnCellAddressesDictionary[worksheetName].Add(
                                periodCell.GetAddress(true, true, false, true));
                    }
                }
            }
            
            // Duplicates take priority over format failures. The exception is thrown after all
            // sheets have been scanned, and no result object is returned.
            if (worksheetsWithDuplicatePeriods.Any())
            {
                // The two lists are filled in step, so index i pairs a sheet name with its header
                // row. For example, sheet Drivers with row 5 becomes Drivers!5:5.
                var worksheetsColumnAddresses = worksheetsColumnHeaderRows.Select((row, index) => worksheetsWithDuplicatePeriods[index] + "!" + row + ":" + row);
                throw new ToolkitErrorCodeExceptions.DuplicatePeriodException("Error: There are duplicates of the same period in " + String.Join(",", worksheetsColumnAddresses) + ".", "Solution: You cannot have duplicate period headers. Please remove any duplicate periods in " + String.Join(",", worksheetsColumnAddresses) + ".");
            }
            

            // Passes only when every collected list is empty. Skipped sheets add no entry, so they
            // cannot cause a failure.
            var checkPassed = !(failedPeriodColumnCellAddressesDictionary.Values.Any(v => v.Any()));
            return new CompatibilityCheckResult(
                CheckName,
                checkPassed
                    ? passDescription
                    : CreateFailedCheckMessage(failedPeriodColumnCellAddressesDictionary),
                checkPassed,
                CompatibilityCheckResult.Fixable.No
            );
        }

        /// <summary>
        /// Returns the manager when the sheet exists, and null when it is absent or when reading
        /// the manager throws. Only a BaseLanvoraException with error code 2.2.2 is recorded, as a
        /// duplicate-period sheet. Any other exception leaves both lists unchanged.
        /// </summary>
        private ColumnManager GetColumnManagerForWorksheet(StandardWorksheet worksheet, ref List<string> worksheetsWithDuplicatePeriods, ref List<string> worksheetsColumnHeaderRows)
        {
            // If column manager is null, than there find duplicate period headers in the new column manager.
            try
            {
                if (worksheet.Worksheet != null)
                {
                    return worksheet.ColumnManager;
                }
            }
            catch (Exception e)
            {
                if (e is BaseLanvoraException exception && exception.ErrorCode.Equals("2.2.2"))
                {
                    // A null header range records an empty row string. This keeps the row list the
                    // same length as the sheet name list that is filled next.
                    worksheetsColumnHeaderRows.Add(worksheet.GetCommonColumnHeaderRange()?.Row.ToString() ?? string.Empty);
                    worksheetsWithDuplicatePeriods.Add(worksheet.Name);
                }
            }

            return null;
        }

        private bool CellIsDividerColumnHeader(IRange periodCell, ColumnManager columnManager)
        {
            // Looks one column to each side of the cell. A null period on either side means the
            // cell is not treated as a divider.
            Period periodToTheLeft = columnManager.GetPeriodByColumnNumber(periodCell.Column - 1);
            Period periodToTheRight = columnManager.GetPeriodByColumnNumber(periodCell.Column + 1);
            Period mrqPeriod = columnManager.GetPeriodByIdentifierString(lanvoraWorkbook.Meta.MrqPeriod);

            // The cell counts as a divider only when the left period compares greater than the
            // period for the workbook's MrqPeriod identifier, the right period compares less, and
            // the two periods differ in PeriodType.
            return periodToTheLeft != null && periodToTheRight != null &&
                   periodToTheLeft > mrqPeriod && periodToTheRight < mrqPeriod &&
                   periodToTheRight.PeriodType != periodToTheLeft.PeriodType;
        }

        private string CreateFailedCheckMessage(Dictionary<string, List<string>> failedCellDictionary)
        {
            // The intro lists the accepted formats. Failed addresses follow as one bullet per
            // line, in the order the dictionary enumerates its entries.
            var messageDescription = "To update this model with the Updater tool, all period columns must have a period header in row 5 that follows Lanvora’s period header format. Your period headers must adhere to the following format requirements:" +
                                     Environment.NewLine + Environment.NewLine + "\t- Fiscal year periods: FY{year} e.g. FY2021" +
                                     Environment.NewLine + "\t- Quarter periods: Q{quarter number}-{year} e.g. Q1-2021" +
                                     Environment.NewLine + "\t- Half-year periods: H{half number}-{year} e.g. H1-2021" +
                                     Environment.NewLine + Environment.NewLine + "There are period header cells that have either been deleted or are incorrectly formatted:" +
                                     Environment.NewLine + Environment.NewLine;

            var stringBuilder = new System.Text.StringBuilder(messageDescription);

            foreach (KeyValuePair<string, List<string>> item in failedCellDictionary)
            {
                if (item.Value.Any())
                {
                    foreach (string cell in item.Value)
                    {
                        stringBuilder.AppendLine("\t- " + cell);
                    }
                }
            }

            // Blank cells that failed the divider test are still listed above, so annual-grouped
            // users are told that some entries may be intended blanks.
            if (isAnnualGrouped)
            {
                stringBuilder.AppendLine(
                    Environment.NewLine + "If your model is Annual Grouped, there may be cells shown above that are part of a blank divider column that should remain blank. Only non-divider period headers need to be fixed.");
            }

            return stringBuilder.ToString();
        }
    }
}
