using System;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows
{
    /// <summary>
    /// Base for row comparisons between a new and an original workbook; each helper returns false
    /// when either side lacks the data it compares.
    /// </summary>
    public abstract class RowComparer
    {
        /// <summary>
        /// 2.0004 and 2.0001 both round to 2.000 and match. 2.0004 and 2.0006 round to 2.000 and
        /// 2.001 and do not, even though they differ by less than 0.001.
        /// </summary>
        private const int RoundingDigits = 3;

        protected const int TitleColumnNumber = 1;

        protected LanvoraWorkbook OriginalWorkbook { get; }

        protected LanvoraWorkbook NewWorkbook { get; }

        /// <summary>
        /// Parameters come new first, then original, the same order the comparison methods take
        /// their rows in.
        /// </summary>
        protected RowComparer(LanvoraWorkbook newWorkbook, LanvoraWorkbook originalWorkbook)
        {
            OriginalWorkbook = originalWorkbook;
            NewWorkbook = newWorkbook;
        }

        public abstract bool RowsAreCertainlyNotEquivalent(IRange newRow, IRange originalRow);

        public abstract bool RowsAreEquivalent(IRange newRow, IRange originalRow);

        public abstract bool RowsAreEquivalent(IRange newRow, IRange originalRow, double equivalentDataPointsThreshold);

        /// <summary>
        /// Null and empty count alike, so two blank cells never match.
        /// </summary>
        protected bool CellsAreEqual(string cell1String, string cell2String)
        {
            // disqualify for comparing two empty cells
            if (string.IsNullOrEmpty(cell1String) || string.IsNullOrEmpty(cell2String)) return false;

            // Numeric comparison applies only when both strings parse in the current culture, so
            // "1" and "1.0" match. If either fails to parse, the strings are compared exactly,
            // with case.
            if (double.TryParse(cell1String, out double cell1Number) && double.TryParse(cell2String, out double cell2Number))
            {
                // accounts for different having small rounding differences when looking at numbers
                return Math.Round(cell1Number, RoundingDigits) == Math.Round(cell2Number, RoundingDigits);
            }

            // ie - non numeric comparison of strings
            return cell1String == cell2String;
        }

        /// <summary>
        /// note!!! be mindful that changing this function changes every workbook comparison, and is the main equality function for rows, add argument to limit scope or something if doesnt need to affect every workbook comparison approach!
        /// </summary>
        protected bool TitleCellsAreEqual(IRange newRow, IRange originalRow)
        {
            var newRowTitleCell = newRow.ChangeColumns(TitleColumnNumber);
            var originalRowTitleCell = originalRow.ChangeColumns(TitleColumnNumber);
            // A missing title on either side means no match, even when both are missing.
            if (newRowTitleCell.Value is null || originalRowTitleCell.Value is null) return false;
            // Values are trimmed and compared ignoring case first. Formulas are only checked when
            // the values differ.
            if (string.Equals(newRowTitleCell.Value.ToString().Trim(), originalRowTitleCell.Value.ToString().Trim(), StringComparison.OrdinalIgnoreCase)) return true;

            // some rows have a title that is a link, eg - references other titles
            // ensure exact tiles formulas match...
            if (newRowTitleCell.HasFormula && originalRowTitleCell.HasFormula && string.Equals(newRowTitleCell.Formula.ToString().Trim(), originalRowTitleCell.Formula.ToString().Trim(), StringComparison.OrdinalIgnoreCase))
            {
                  return true;
            }

            return false;
        }

        /// <summary>
        /// certain 'flags' rows exist such as 'FLAG_AdjustmentNote' that are part of every library, yet the row title does not match anything the user has changed, therefore this row would appear nowhere in the workbooks row comparison equality check. The title exists in the symantic library and differs between libraies etc by row # with such 'flags' so we need equality of the names to accomplish this
        /// </summary>
        protected bool AnyLibraryWideNameIsEqual(IRange newRow, IRange originalRow)
        {
            var newWorksheet = NewWorkbook.GetStandardWorksheetByRange(newRow);
            var originalWorksheet = OriginalWorkbook.GetStandardWorksheetByRange(originalRow);
            var newWorksheetLibraryWideRowsNamesForRow = newWorksheet.WorksheetNamesManager.GetAllNamesByRow(newRow.Row).Select(n => n.Identifier).Where(n => n.StartsWith(newWorksheet.RowNameStartConvention));
            var originalRowLibraryWideNames = originalWorksheet.WorksheetNamesManager.GetAllNamesByRow(originalRow.Row).Select(n => n.Identifier).Where(n => n.StartsWith(originalWorksheet.RowNameStartConvention));
            // One shared name is enough. Each side is filtered by its own worksheet's name prefix.
            return newWorksheetLibraryWideRowsNamesForRow.Any(x => originalRowLibraryWideNames.Any(y => x.Equals(y, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// compares the company specific row names of both rows, ignoring case; rows without such a name are not equal
        /// </summary>
        protected bool CompanySpecificRowNameIsEqual(IRange newRow, IRange originalRow)
        {
            var newWorksheet = NewWorkbook.GetStandardWorksheetByRange(newRow);
            var originalWorksheet = OriginalWorkbook.GetStandardWorksheetByRange(originalRow);
            var newRowCompanySpecificRowName = newWorksheet.WorksheetNamesManager.GetRowNamesByRow(newRow.Row)?.CompanySpecific?.Identifier;
            var originalrowCompanySpecificRowName = originalWorksheet.WorksheetNamesManager.GetRowNamesByRow(originalRow.Row)?.CompanySpecific?.Identifier;
            // Rows lacking a company specific name on either side never match.
            if (string.IsNullOrEmpty(newRowCompanySpecificRowName) || string.IsNullOrEmpty(originalrowCompanySpecificRowName)) return false;
            return newRowCompanySpecificRowName.Equals(originalrowCompanySpecificRowName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
