using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using ResearchUtilities.WorkingRangeFormulas;
using ModelModification.WorkingRangeFormulas;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public class DuplicateDataRowIdentifier
    {
        /// <summary>
        /// Marks a cell as having no value. Such cells take no part in the comparison.
        /// </summary>
        private const string NoSpecifiedValue = "NSV";

        /// <summary>
        /// This method determines if all standardWorksheetRowsToCompare are duplicates of each other.
        /// It will return a positive result only if all values on all standardWorksheetRowsToCompare can
        /// be compared, and all results are duplicates.
        /// It'll will return null if some checks can be affirmed but not others. This allows us to
        /// always show the row that returns a null value, and in some cases show duplicate rows
        /// as well.
        /// It will return a negative result if at least one result is found to not be duplicate
        /// It will call the row "duplicates" valid if periodCollections are missing, but the minimumExistingValues
        /// interval is respected (e.g. 10 out of 15, if minimumExistingValues was set to 10, will return true and not null).
        /// </summary>
        /// <returns>A mixed bool for various cases: all true, all false or some true and some null</returns>
        public static bool? AllRowsAreDuplicates(StandardWorksheet standardWorksheet, IEnumerable<IRange> standardWorksheetRowsToCompare, PeriodCollection periodsToCompare, int minimumExistingValues = 10, int? maxPeriodsToCompare = null, int doubleValueRoundingDigits = 6)
        {
            // Fewer than two rows, including none, count as duplicates.
            if (standardWorksheetRowsToCompare.Count() < 2)
            {
                return true;
            }

            var gotAnyNullResults = false;
            var firstWorkingRange = standardWorksheetRowsToCompare.First();
            // Every row is compared against the first row only, not against each other.
            foreach (var secondWorkingRange in standardWorksheetRowsToCompare.Skip(1))
            {
                var resultAreRowsDuplicates = RowsAreDuplicates(standardWorksheet, firstWorkingRange, secondWorkingRange, periodsToCompare, minimumExistingValues, maxPeriodsToCompare, doubleValueRoundingDigits);
                if (resultAreRowsDuplicates == null)
                {
                    gotAnyNullResults = true;
                    continue;   // deliberately skipping the return statement below until one of the other comparisons fail
                }

                // A false result ends the loop at once, even after earlier null results.
                if (resultAreRowsDuplicates == false)
                {
                    return false;
                }
            }
            
            // Returns true only when every comparison returned true.
            if (!gotAnyNullResults)
            {
                return true;
            }

            return null;
        }
        /// <summary>
        /// This methods determines whether the rows at standardWorksheetRow1 and standardWorksheetRow2 are duplicates of each other.
        /// It will return a positive result only if all the values on all the columns identified by periodsToCompare can be compared,
        /// and all results are duplicates.
        /// It will return null if fewer than minimumExistingValues values can be checked. This allows us to
        /// always show the row that returns a null value.
        /// It will return a negative result if at least one result is found to not be duplicate
        /// It will call the rows "duplicates" valid if periodCollections are missing, but the minimumExistingValues
        /// interval is respected (e.g. 10 out of 15, if minimumExistingValues was set to 10, will return true).
        /// </summary>
        public static bool? RowsAreDuplicates(StandardWorksheet standardWorksheet, IRange standardWorksheetRow1, IRange standardWorksheetRow2, PeriodCollection periodsToCompare, int minimumExistingValues = 10, int? maxPeriodsToCompare = null, int doubleValueRoundingDigits = 6)
        {
            // The same row number on a sheet with the same name is treated as a duplicate without
            // reading any cells.
            if (standardWorksheetRow1.Row == standardWorksheetRow2.Row 
                && standardWorksheetRow1.Worksheet.Name == standardWorksheetRow2.Worksheet.Name)
            {
                return true;
            }
            
            var periodCollectionOrganizer = new PeriodCollectionOrganizer(standardWorksheet);
            // Cells of the first row in the period collection's columns, rightmost column first.
            // maxPeriodsToCompare therefore keeps only the rightmost columns.
            var dataCellsSorted = periodCollectionOrganizer.PeriodCollectionDict[periodsToCompare]
                .Select(c => ((Column)c).GetRowCell(standardWorksheetRow1.Row))
                .OrderByDescending(c => c.Column)
                .ToList();
            
            // For example, 15 columns with a maximum of 10 compares 10 cells. A maximum of 20, or
            // none, compares all 15.
            var totalValuesToCompare = maxPeriodsToCompare.HasValue && maxPeriodsToCompare.Value <= dataCellsSorted.Count() ? maxPeriodsToCompare.Value : dataCellsSorted.Count();

            var totalExistingValuesInTheRow = 0;
            for (var i = 0; i < totalValuesToCompare; i++)
            {
                var firstCell = dataCellsSorted[i];
                var rowDataStringForCell = GetRowDataStringForCell(firstCell, doubleValueRoundingDigits);

                // Cell in the second row under the same column.
                var secondCell = standardWorksheetRow2.ChangeColumns(firstCell.Column);
                var secondRowDataString = GetRowDataStringForCell(secondCell, doubleValueRoundingDigits);

                // values differently signed could be expense values, and being expenses are expected to be duplicates, we drop the sign
                if (rowDataStringForCell != NoSpecifiedValue 
                    && secondRowDataString != NoSpecifiedValue)
                {
                    if (rowDataStringForCell.TrimStart('-') != secondRowDataString.TrimStart('-'))
                    {
                        return false;
                    }

                    // Only pairs where both cells hold a value are counted. A pair with one side
                    // empty is neither a mismatch nor a counted value. For example, 9 matching
                    // pairs with a minimum of 10 gives null.
                    totalExistingValuesInTheRow++;
                }
            }

            // any row with empty values is absolved from the duplicate row rule unless it's found to be non-unique -- advance to manual check
            if (totalExistingValuesInTheRow < minimumExistingValues)
            {
                return null;
            }
            
            return true;
        }

        /// <summary>Returns NoSpecifiedValue if the cell is empty or is a formula evaluating to 0</summary>
        private static string GetRowDataStringForCell(IRange cell, int doubleValueRoundingDigits)
        {
            var rawValue = cell.Value?.ToString();
            // A "0" produced by a formula counts as empty. A typed 0 is kept as a value.
            if (string.IsNullOrEmpty(rawValue) || (rawValue == "0" && cell.HasFormula))
            {
                return NoSpecifiedValue;
            }

            // Numbers are rounded before comparison. With 6 digits, both 1.23456789 and 1.2345679
            // become "1.234568".
            if (double.TryParse(rawValue, out var doubleResult))
            {
                return System.Math.Round(doubleResult, doubleValueRoundingDigits).ToString();
            }

            // Non-numeric text is compared exactly as written, case-sensitive, after any leading
            // minus signs are trimmed.
            return rawValue;
        }
    }
}
